// Stand-in for the FullSerializer JSON library (namespace FullSerializer): fsSerializer, fsData, fsResult, fsJsonParser, fsJsonPrinter, handing on to Newtonsoft.Json.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    /// <summary>A parsed JSON tree.</summary>
    public sealed class fsData
    {
        /// <summary>
        /// Holds only a Newtonsoft token; the library's fsData offers type checks and accessors
        /// such as AsDictionary, which this stub lacks.
        /// </summary>
        internal readonly JToken Token;

        internal fsData(JToken token)
        {
            Token = token;
        }
    }

    /// <summary>
    /// Carries only an error message, so a default value means success; the library's fsResult also
    /// collects warnings and other messages.
    /// </summary>
    public struct fsResult
    {
        private string error;

        internal static fsResult Fail(string message)
        {
            return new fsResult { error = message };
        }

        /// <summary>Throws when the operation failed (this stand-in raises no warnings).</summary>
        public fsResult AssertSuccessWithoutWarnings()
        {
            if (error != null)
            {
                throw new Exception(error);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            return new fsData(JToken.Parse(input));
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return data.Token.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// Writes public fields, [SerializeField] fields and auto-properties; enums by name; an object whose type differs
    /// from the declared one carries its type name under "$type".
    /// </summary>
    public class fsSerializer
    {
        private readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            SerializationBinder = new Binder(),
            Converters = { new StringEnumConverter() }
        });

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = null;
            try
            {
                var writer = new JTokenWriter();
                json.Serialize(writer, instance, storageType);
                data = new fsData(writer.Token);
                return new fsResult();
            }
            catch (Exception e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                result = data.Token.ToObject(storageType, json);
                return new fsResult();
            }
            catch (Exception e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        private class Resolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new System.Collections.Generic.List<MemberInfo>();
                var chain = new System.Collections.Generic.List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                // base class members first
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                        {
                            continue;
                        }
                        if (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), true))
                        {
                            members.Add(f);
                        }
                    }
                    foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (p.GetMethod != null && p.SetMethod != null && p.GetMethod.IsDefined(typeof(CompilerGeneratedAttribute), false))
                        {
                            members.Add(p);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        /// <summary>Type names without the assembly, looked up in every loaded assembly.</summary>
        private class Binder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(typeName);
                    if (t != null)
                    {
                        return t;
                    }
                }
                throw new JsonSerializationException("Unknown type " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }
    }
}

// Stand-in for the engine's JsonUtility (UnityEngine): JSON through Newtonsoft.Json with the engine's rules — public fields and
// [SerializeField] private fields only (no properties), nested [Serializable] types, lists and arrays, enums as numbers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Null fields are written as null here, while the engine has no null for them: it writes a
        /// null string as "" and a null nested [Serializable] object as one with default values.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            // A top-level array or list is written here as a JSON array, while the engine's
            // JsonUtility does not support an array or list at the top level.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (JsonException e)
            {
                // the engine reports text it cannot parse as an ArgumentException
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
        }

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                        if (marked && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            // Dictionaries, interfaces, engine objects and nested arrays are left out, as the engine leaves them out.
            private static bool IsSerializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                if (t.IsArray)
                {
                    return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsElement(t.GetGenericArguments()[0]);
                }
                return IsElement(t);
            }

            private static bool IsElement(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Object).IsAssignableFrom(t))
                {
                    return false;
                }
                // Collections other than the outer List and array (dictionaries, sets...) are not serialized.
                if (t.Namespace != null && t.Namespace.StartsWith("System"))
                {
                    return false;
                }
                return t.IsDefined(typeof(SerializableAttribute), false);
            }
        }
    }
}

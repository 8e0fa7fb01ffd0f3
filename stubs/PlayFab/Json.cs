// Stand-in for the PlayFab SDK's JSON helpers (namespace PlayFab.Json): JsonWrapper, PlayFabSimpleJson and JsonObject, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    /// <summary>A JSON object read into plain values (the SDK's reading of a cloud script's result).</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public static class JsonWrapper
    {
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class PlayFabSimpleJson
    {
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>JSON read as the SDK reads it: objects as JsonObject, arrays as lists, plain values.</summary>
        internal static object Plain(JToken token)
        {
            if (token is JObject)
            {
                var obj = new JsonObject();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    obj.Add(property.Name, Plain(property.Value));
                }
                return obj;
            }
            if (token is JArray)
            {
                return ((JArray)token).Select(Plain).ToList();
            }
            return token == null ? null : ((JValue)token).Value;
        }
    }
}

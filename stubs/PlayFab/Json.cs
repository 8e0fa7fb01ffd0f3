// Stand-in for the PlayFab SDK's JSON helpers (namespace PlayFab.Json): JsonWrapper, PlayFabSimpleJson and JsonObject, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlayFab.Json
{
    /// <summary>A JSON object read into plain values (the SDK's reading of a cloud script's result).</summary>
    public class JsonObject : Dictionary<string, object>
    {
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
    }
}

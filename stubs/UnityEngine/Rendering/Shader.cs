// Stand-in for the engine's Shader (UnityEngine): a named holder, property name ids, and the global values and keywords set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> names = new List<string>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();
        private static readonly HashSet<string> keywords = new HashSet<string>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }

        // The same name always gives the same id; ids count up from 1 in order of first use.
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                names.Add(name);
                id = names.Count;
                ids[name] = id;
            }
            return id;
        }

        internal static string IDToName(int id) => id >= 1 && id <= names.Count ? names[id - 1] : null;

        public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;
        public static void SetGlobalInt(int nameID, int value) => SetGlobalFloat(nameID, value);
        public static float GetGlobalFloat(int nameID) => globalFloats.TryGetValue(nameID, out float v) ? v : 0f;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));

        public static void EnableKeyword(string keyword) => keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }
}

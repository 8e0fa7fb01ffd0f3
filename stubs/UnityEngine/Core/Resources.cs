// Stand-in for the engine's Resources and TextAsset (UnityEngine): data files are read from Application.dataPath +
// "/Resources"; any other asset asked for is a blank one named after its path (a GameObject kept outside the scene, to be
// copied by Instantiate), made once and kept until unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);
        public TextAsset() : this("") { }
        public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { bytes = data; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] extensions = { ".json", ".txt", ".xml", ".bytes", ".csv" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in extensions)
                {
                    string file = Path.Combine(Application.dataPath, "Resources", path + ext);
                    if (File.Exists(file)) return Keep("TextAsset:" + path, () => new TextAsset(File.ReadAllBytes(file)));
                }
            if (type == typeof(Object)) type = typeof(GameObject);
            string name = Path.GetFileName(path);
            return Keep(type.FullName + ":" + path, () =>
            {
                if (type == typeof(GameObject))
                    return new GameObject(name, typeof(Transform), true) { asset = true };
                if (type.IsAbstract || type.GetConstructor(BindingFlags, null, Type.EmptyTypes, null) == null) return null;
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            });
        }

        const System.Reflection.BindingFlags BindingFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        static Object Keep(string key, Func<Object> make)
        {
            if (!cache.TryGetValue(key, out Object o) || !o) cache[key] = o = make();
            return o;
        }

        // Done on the next frame; the asset is there at once.
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };

        // The next Load makes the asset afresh.
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(pair.Value, assetToUnload)) cache.Remove(pair.Key);
        }

        // Every asset stays loaded while it is used, so there is nothing to free; the operation is done on the next frame.
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}

// Stand-in for the engine's SceneManager and Scene (UnityEngine.SceneManagement): scenes are names only, no content is
// loaded. A load happens at the start of the next frame; a Single load first destroys every object not kept by
// DontDestroyOnLoad. New objects go into the active scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name => SceneManager.names[handle];
        public bool isLoaded => SceneManager.loaded.Contains(handle);

        // The scene's top objects, in order.
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Transform.roots.Select(t => t.go).Where(g => g.scene == h && !g.keep).ToArray();
        }
    }

    public static class SceneManager
    {
        // Per handle: the name and build index (-1 when loaded by name); the loaded handles in load order.
        internal static readonly List<string> names = new List<string>();
        internal static readonly List<int> indices = new List<int>();
        internal static readonly List<int> loaded = new List<int>();
        internal static int active;
        static readonly List<(int handle, LoadSceneMode mode, AsyncOperation op)> pending = new List<(int, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            names.Clear();
            indices.Clear();
            loaded.Clear();
            pending.Clear();
            active = Add("", 0);
            loaded.Add(active);
        }

        static int Add(string name, int index)
        {
            names.Add(name);
            indices.Add(index);
            return names.Count - 1;
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene { handle = loaded[index] };
        public static Scene GetActiveScene() => new Scene { handle = active };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene.handle;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Add(sceneName, -1), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Add("", sceneBuildIndex), mode);

        static AsyncOperation Queue(int handle, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((handle, mode, op));
            return op;
        }

        // Called by the frame loop at the start of each frame.
        internal static void Pending()
        {
            foreach (var (handle, mode, op) in pending.ToArray())
            {
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject g in GameObject.all.ToArray())
                        if (g.tf.p == null && !g.asset && !g.keep) g.Die();
                    loaded.Clear();
                    active = handle;
                }
                loaded.Add(handle);
                sceneLoaded?.Invoke(new Scene { handle = handle }, mode);
            }
        }
    }
}

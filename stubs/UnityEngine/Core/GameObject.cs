// Stand-in for the engine's GameObject (UnityEngine): a named holder of components (its Transform first), active or not
// by itself and through its parents; components wake when the object becomes active in the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal Transform tf;
        // self: activeSelf; asset: a loaded prefab, outside every scene; keep: marked DontDestroyOnLoad.
        [NonSerialized] internal bool self = true, asset, keep;
        [NonSerialized] internal int scene;

        /// <summary>
        /// Any string can be set as the tag here; Unity throws a UnityException when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true)
        {
            tf.Attach(null);
            foreach (Type t in components) AddComponent(t);
        }

        // Made but placed nowhere yet.
        internal GameObject(string name, Type transformType, bool unplaced)
        {
            this.name = name;
            scene = SceneManager.active;
            all.Add(this);
            tf = (Transform)Activator.CreateInstance(transformType, true);
            tf.go = this;
            comps.Add(tf);
        }

        internal GameObject Live() => destroyed ? throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.") : this;

        public GameObject gameObject => this;
        public Transform transform => Live().tf;
        /// <summary>
        /// Only transform checks for destruction; activeSelf, SetActive, tag and the component
        /// lookups keep working on a destroyed object here, where Unity throws
        /// MissingReferenceException.
        /// </summary>
        public bool activeSelf => self;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tf; ; t = t.p)
                {
                    if (!t.go.self) return false;
                    if (t.p == null) return !t.go.asset;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            Changed(was);
        }

        // Wakes or puts to sleep what a change of activeSelf or parent switched on or off.
        internal void Changed(bool was)
        {
            bool now = activeInHierarchy;
            if (was != now) Propagate(now);
        }

        internal void Propagate(bool on)
        {
            foreach (Component c in comps.ToArray())
                if (c is Behaviour b && !b.destroyed) { if (on) b.Wake(); else b.Sleep(); }
            foreach (Transform k in tf.kids.ToArray())
                if (k.go.self && !k.destroyed) k.go.Propagate(on);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tf is RectTransform)) return tf.ToRect();
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (q != null && !q.IsAbstract && GetComponent(q) == null) AddComponent(q);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            (c as Behaviour)?.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            if (includeInactive || activeInHierarchy) Fill(l, includeInactive, true);
            return l.Count > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            if (includeInactive || activeInHierarchy) Fill(l, includeInactive, false);
            return l.ToArray();
        }

        void Fill<T>(List<T> l, bool all, bool one)
        {
            foreach (Component c in comps)
                if (c is T t) { l.Add(t); if (one) return; }
            foreach (Transform k in tf.kids)
            {
                if (all || k.go.self) k.go.Fill(l, all, one);
                if (one && l.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tf; t != null; t = t.p)
                if (t.go.activeInHierarchy && t.go.GetComponent<T>() is T c) return c;
            return default;
        }

        // Calls the named method (with value, if it takes one argument) on every MonoBehaviour of the object.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in comps.ToArray())
                if (c is MonoBehaviour m) EngineHost.Send(m, methodName, value, true);
        }

        // The first active object of that name, or of that path ("a/b/c", "/root/child").
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject g in all)
            {
                if (!g.activeInHierarchy) continue;
                Transform t = g.tf;
                int i = parts.Length - 1;
                for (; i >= 0 && t != null && t.go.nm == parts[i]; i--) t = t.p;
                if (i < 0 && (t == null || !name.StartsWith("/"))) return g;
            }
            return null;
        }

        // Destroys the object and its children at once, after their OnDisable and OnDestroy.
        internal void Die()
        {
            if (destroyed) return;
            foreach (Component c in comps.ToArray()) (c as Behaviour)?.Kill();
            foreach (Transform k in tf.kids.ToArray()) k.go.Die();
            tf.Siblings()?.Remove(tf);
            all.Remove(this);
            destroyed = true;
            foreach (Component c in comps) c.destroyed = true;
        }

        // A copy of this object and its children, components made but not filled in, placed nowhere.
        internal GameObject CopyTree(Dictionary<object, object> map)
        {
            var g = new GameObject(nm, tf.GetType(), true) { tag = tag, layer = layer, self = self };
            map[this] = g;
            map[tf] = g.tf;
            foreach (Component c in comps)
            {
                if (c is Transform) continue;
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = g;
                g.comps.Add(k);
                map[c] = k;
            }
            foreach (Transform k in tf.kids)
            {
                Transform kt = k.go.CopyTree(map).tf;
                kt.p = g.tf;
                g.tf.kids.Add(kt);
            }
            return g;
        }
    }
}

// Stand-in for the engine's Object (UnityEngine): names, instance ids, the null test that treats a destroyed object as
// null, copies of objects and whole hierarchies, destroying (at the end of the frame or at once) and finding live ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        [NonSerialized] internal int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal string nm = "";

        public string name
        {
            get => this is Component c ? c.go.nm : nm;
            set { if (this is Component c) c.go.nm = value; else nm = value; }
        }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => (o is null || o is Object) && this == (Object)o;
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Clone(original, parent, true, position, rotation);

        // A GameObject (or a component's GameObject) is copied with all its children and components; the copy's fields
        // point at the copies of objects that belonged to the original hierarchy. It wakes once placed.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                // Any other object is copied field by field with MemberwiseClone, so lists and
                // class instances it holds are shared with the original; Unity's Instantiate
                // copies its serialized data into new ones.
                var o = (Object)original.MemberwiseClone();
                o.id = ++lastId;
                o.nm = original.nm + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject g = src.CopyTree(map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, pair.Value, c.GetType(), map);
            g.nm = src.nm + "(Clone)";
            Transform st = src.tf, t = g.tf;
            t.Attach(parent);
            if (pos != null)
            {
                t.position = pos.Value;
                t.rotation = rot;
            }
            else if (parent == null || worldStays)
            {
                t.position = st.position;
                t.rotation = st.rotation;
                if (parent != null) t.localScale = Transform.Div(st.lossyScale, parent.lossyScale);
            }
            if (g.activeInHierarchy) g.Propagate(true);
            return (Object)map[original];
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), map));
        }

        // Objects of the copied hierarchy become their copies, other engine objects stay shared; arrays, lists,
        // dictionaries and serializable classes are copied so that the copy owns its own. Delegates (listeners added
        // while running) are not copied.
        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate) return v;
            if (map.TryGetValue(v, out object m)) return m;
            Type t = v.GetType();
            if (v is Object || t.IsValueType) return v;
            if (v is Array a && a.Rank == 1)
            {
                var c = (Array)a.Clone();
                map[v] = c;
                if (!t.GetElementType().IsValueType)
                    for (int i = 0; i < c.Length; i++) c.SetValue(Copy(a.GetValue(i), map), i);
                return c;
            }
            if (t.IsGenericType && (v is IList || v is IDictionary))
            {
                object c = Activator.CreateInstance(t);
                map[v] = c;
                if (v is IList l) foreach (object e in l) { if (!(e is Delegate)) ((IList)c).Add(Copy(e, map)); }
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)c)[Copy(e.Key, map)] = Copy(e.Value, map);
                return c;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                map[v] = c;
                CopyFields(v, c, t, map);
                return c;
            }
            return v;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        // Takes effect at the end of the frame (or the first frame end after t seconds of game time).
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) EngineHost.doomed.Add((obj, Time.t + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            // Destroying a prefab loaded through Resources works here; Unity refuses to destroy
            // assets with DestroyImmediate unless allowDestroyingAssets is passed.
            if (!Alive(obj)) return;
            if (obj is GameObject g) g.Die();
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                (c as Behaviour)?.Kill();
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // The object's root stays through a Single scene load.
        public static void DontDestroyOnLoad(Object target)
        {
            // A child object here marks its root as kept; Unity only warns when the target is not
            // a root GameObject or a component on one.
            GameObject g = target as GameObject ?? (target as Component)?.go;
            if (Alive(g)) g.tf.Root().go.keep = true;
        }

        // GameObjects and components of GameObjects active in the hierarchy.
        internal static IEnumerable<Object> Live(Type type)
        {
            foreach (GameObject g in GameObject.all.ToArray())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.comps) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => Live(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => Live(type).ToArray();
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.Send(o, "Awake");
            EngineHost.Send(o, "OnEnable");
            return o;
        }
    }
}

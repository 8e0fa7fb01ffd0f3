// Stand-in for the engine's Component, Behaviour and MonoBehaviour (UnityEngine): parts of a GameObject. A Behaviour gets
// the engine's messages (Awake, OnEnable, Start, Update...) from EngineHost while it is enabled on an active object; a
// MonoBehaviour also runs coroutines and delayed calls.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => destroyed ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : go;
        public Transform transform => gameObject.tf;
        public string tag { get => go.tag; set => go.tag = value; }

        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool en = true;
        // awake: Awake was called; on: OnEnable was called last (not OnDisable); started: Start was called.
        [NonSerialized] internal bool awake, on, started;

        public bool enabled
        {
            get => en;
            set { if (en != value) { en = value; Refresh(); } }
        }

        public bool isActiveAndEnabled => on;

        // On its object becoming active: Awake once, then OnEnable if enabled.
        internal void Wake()
        {
            if (destroyed || !go.activeInHierarchy) return;
            if (!awake)
            {
                awake = true;
                EngineHost.live.Add(this);
                EngineHost.Send(this, "Awake");
            }
            Refresh();
        }

        internal void Refresh()
        {
            bool want = awake && en && !destroyed && go.activeInHierarchy;
            if (want == on) return;
            on = want;
            EngineHost.Send(this, want ? "OnEnable" : "OnDisable");
        }

        // On its object becoming inactive: OnDisable, and its coroutines end.
        internal void Sleep()
        {
            Refresh();
            if (this is MonoBehaviour m) EngineHost.routines.RemoveAll(c => c.owner == m && c.Stop());
        }

        internal void Kill()
        {
            if (on) { on = false; EngineHost.Send(this, "OnDisable"); }
            if (awake) EngineHost.Send(this, "OnDestroy");
            if (this is MonoBehaviour m)
            {
                m.StopAllCoroutines();
                m.CancelInvoke();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine at once up to its first yield; it goes on from the frame loop. An inactive object starts none.
        public Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = EngineHost.Method(GetType(), methodName, true);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Start((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null), methodName);
        }

        Coroutine Start(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine, method = methodName };
            EngineHost.routines.Add(c);
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => EngineHost.routines.RemoveAll(c => c.owner == this && c == routine && c.Stop());
        public void StopCoroutine(IEnumerator routine) => EngineHost.routines.RemoveAll(c => c.owner == this && c.routine == routine && c.Stop());
        public void StopCoroutine(string methodName) => EngineHost.routines.RemoveAll(c => c.owner == this && c.method == methodName && c.Stop());
        public void StopAllCoroutines() => EngineHost.routines.RemoveAll(c => c.owner == this && c.Stop());

        // Calls the named method after time seconds (game time), then every repeatRate seconds if repeating.
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.invokes.Add(new EngineHost.Call { owner = this, method = methodName, due = Time.t + time, rate = repeatRate });

        public void CancelInvoke() => EngineHost.invokes.RemoveAll(c => c.owner == this);
        public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(c => c.owner == this && c.method == methodName);
        public bool IsInvoking() => EngineHost.invokes.Exists(c => c.owner == this);
        public bool IsInvoking(string methodName) => EngineHost.invokes.Exists(c => c.owner == this && c.method == methodName);
    }
}

// Stand-in for the engine's player loop and clock (UnityEngine.Time): EngineHost.Step runs frames of a fixed length
// (no wall clock, so runs repeat): Start, FixedUpdate, Update, delayed calls, coroutines, LateUpdate, end-of-frame
// coroutines, then the destroys that are due. Messages are found by name (private ones too) and cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        // Game time, unscaled time and fixed-step time, kept in double so long runs stay exact. Before the first frame
        // the frame times are one frame's length.
        internal static double t, ut, ft;
        internal static float dt = 1f / 60f, udt = 1f / 60f;
        internal static bool inFixed;

        public static float time => (float)(inFixed ? ft : t);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => (float)ut;
        public static float unscaledDeltaTime => udt;
        public static float realtimeSinceStartup => (float)ut;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class EngineHost
    {
        public static float FrameTime = 1f / 60f;

        internal sealed class Call
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
            internal float rate;
        }

        internal static readonly List<Behaviour> live = new List<Behaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Call> invokes = new List<Call>();
        internal static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        // The named method taking no parameter (or, with withArg, one if it has no parameterless one), on the type or its
        // bases (the most derived first).
        internal static MethodInfo Method(Type type, string name, bool withArg = false)
        {
            if (methods.TryGetValue((type, name, withArg), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = x.GetParameters().Length;
                    if (x.Name == name && (n == 0 || withArg && n == 1) && (m == null || n == 0)) m = x;
                }
            return methods[(type, name, withArg)] = m;
        }

        // Calls a message if the object has it; what it throws is logged, as the engine does. A returned IEnumerator
        // (an IEnumerator Start, say) runs as a coroutine.
        internal static void Send(object target, string message, object arg = null, bool withArg = false)
        {
            MethodInfo m = Method(target.GetType(), message, withArg);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // Runs a coroutine up to its next yield and notes what it waits for. A nested IEnumerator runs as its own
        // coroutine, waited for; one that ends resumes at once those waiting for it.
        internal static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                routines.Remove(c);
                foreach (Coroutine w in routines.ToArray())
                    if (!w.done && w.wait == c) Advance(w);
                return;
            }
            object y = c.routine.Current;
            c.frame = Time.frameCount;
            if (y is IEnumerator nested) y = c.owner.StartCoroutine(nested);
            if (y is WaitForSeconds s) c.until = Time.t + s.seconds;
            c.wait = y;
        }

        static bool Ready(Coroutine c)
        {
            if (c.frame == Time.frameCount) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.t >= c.until - 1e-9;
                case WaitForEndOfFrame _: return false;
                case Coroutine k: return k.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        static void Each(string message, Func<Behaviour, bool> when)
        {
            foreach (Behaviour b in live.ToArray())
                if (!b.destroyed && when(b)) Send(b, message);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame()
        {
            Time.frameCount++;
            Time.udt = FrameTime;
            Time.ut += FrameTime;
            Time.dt = FrameTime * Time.timeScale;
            Time.t += Time.dt;
            SceneManager.Pending();
            Func<Behaviour, bool> starting = b => b.on && !b.started && (b.started = true);
            Each("Start", starting);
            Time.inFixed = true;
            while (Time.fixedDeltaTime > 0f && Time.ft + Time.fixedDeltaTime <= Time.t + 1e-9)
            {
                Time.ft += Time.fixedDeltaTime;
                Each("FixedUpdate", b => b.on && b.started);
            }
            Time.inFixed = false;
            Each("Start", starting);
            Each("Update", b => b.on && b.started);
            foreach (Call c in invokes.ToArray())
            {
                if (c.due > Time.t + 1e-9 || !invokes.Contains(c)) continue;
                if (c.rate > 0f) c.due += c.rate;
                else invokes.Remove(c);
                Send(c.owner, c.method);
            }
            foreach (Coroutine c in routines.ToArray())
                if (!c.done && Ready(c)) Advance(c);
            Each("LateUpdate", b => b.on && b.started);
            foreach (Coroutine c in routines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame) Advance(c);
            foreach (var d in doomed.ToArray())
                if (d.due <= Time.t + 1e-9 && doomed.Remove(d)) Object.DestroyImmediate(d.obj);
            live.RemoveAll(b => b.destroyed);
        }

        // Destroys every object and sets the clock, the scenes and the loaded assets back to the start.
        public static void Reset()
        {
            // an OnDestroy may make a new object (a manager's Instance): destroy those too
            for (int pass = 0; pass < 10 && GameObject.all.Count > 0; pass++)
                foreach (GameObject g in GameObject.all.ToArray())
                    if (g.tf.p == null) g.Die();
            GameObject.all.Clear();
            Transform.roots.Clear();
            live.Clear();
            routines.Clear();
            invokes.Clear();
            doomed.Clear();
            Resources.cache.Clear();
            SceneManager.Reset();
            Input.Reset();
            Time.t = Time.ut = Time.ft = 0;
            Time.dt = Time.udt = FrameTime;
            Time.frameCount = 0;
            Time.inFixed = false;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }
    }
}

// Stand-in for the engine's coroutine handle and yield instructions (UnityEngine): what a coroutine waits for, read by
// EngineHost's frame loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        // What it waits for, the frame it yielded on, the game time a WaitForSeconds ends; done once ended or stopped.
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;

        internal bool Stop() => done = true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting answers true, asked once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // On the unscaled clock; counts from the first time it is asked, and can be yielded again once over.
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float time;
        double end = -1;
        public WaitForSecondsRealtime(float time) { this.time = time; }

        public override bool keepWaiting
        {
            get
            {
                if (end < 0) end = Time.ut + time;
                if (Time.ut < end) return true;
                end = -1;
                return false;
            }
        }
    }

    // Done on the frame after it was made.
    public class AsyncOperation : YieldInstruction
    {
        readonly int ready = Time.frameCount + 1;
        public bool isDone => Time.frameCount >= ready;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

// Stand-in for the engine's Animator (UnityEngine): parameters by name hash and the state last played per layer; no state
// machine runs, so triggers stay set until reset and a state changes only through Play or CrossFade.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public class AnimationClip : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly string fullPath;

        internal AnimatorStateInfo(string fullPath, float normalizedTime)
        {
            this.fullPath = fullPath;
            this.normalizedTime = normalizedTime;
        }

        public int fullPathHash => fullPath == null ? 0 : Animator.StringToHash(fullPath);
        // Tags come from the controller asset, which the stand-in does not have.
        public int tagHash => 0;
        public float normalizedTime { get; }

        public bool IsName(string name) => fullPath != null && (name == fullPath || name == fullPath.Substring(fullPath.LastIndexOf('.') + 1));
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, string> states = new Dictionary<int, string>();
        private readonly Dictionary<int, float> stateTimes = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized => isActiveAndEnabled;

        // A stable hash per name; names seen here can be found again from their hash.
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                names[hash] = name;
                return hash;
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            StringToHash(stateName);
            Enter(stateName, layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Only a hash that StringToHash has already made here can be played; the engine finds
            // any state of the controller by its hash.
            names.TryGetValue(stateNameHash, out string name);
            Enter(name, layer, normalizedTime);
        }

        /// <summary>
        /// The transition length is ignored and the state changes at once, where the engine blends
        /// over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out string state);
            // The stored time never advances, since nothing plays; in the engine it grows while
            // the state runs.
            stateTimes.TryGetValue(layerIndex, out float t);
            return new AnimatorStateInfo(state, t);
        }

        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out int v) ? v : 0;

        // A state is kept by its full path ("Layer.State"); a short name is taken as on "Base Layer".
        private void Enter(string name, int layer, float normalizedTime)
        {
            if (name == null)
            {
                Debug.Log("Animator.Play: no state name is known for this hash");
                return;
            }
            // Layer -1 means layer 0 here, where the engine plays the first state of that name on
            // any layer.
            int index = layer < 0 ? 0 : layer;
            states[index] = name.IndexOf('.') < 0 ? "Base Layer." + name : name;
            stateTimes[index] = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
    }
}

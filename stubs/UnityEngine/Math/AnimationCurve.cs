// Stand-in for the engine's AnimationCurve and Keyframe (UnityEngine): a curve through keys, Hermite between them, flat outside.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] k;

        public AnimationCurve(params Keyframe[] keys)
        {
            k = (Keyframe[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            int i = 1;
            while (i < k.Length && k[i].time < time) i++;
            if (i == k.Length) return k[i - 1].value;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            // An infinite tangent holds the value until the next key (a stepped curve).
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return dt <= 0f ? b.value : a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}

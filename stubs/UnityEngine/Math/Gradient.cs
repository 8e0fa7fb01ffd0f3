// Stand-in for the engine's Gradient (UnityEngine): colour keys and alpha keys, blended linearly between keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        // A new gradient is opaque white throughout.
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys, time, x => x.time, x => x.color, Color.Lerp, Color.white);
            c.a = Blend(alphaKeys, time, x => x.time, x => x.alpha, Mathf.Lerp, 1f);
            return c;
        }

        // Keys are taken in time order; before the first and after the last the end key's value holds.
        static T Blend<K, T>(K[] keys, float time, Func<K, float> at, Func<K, T> val, Func<T, T, float, T> lerp, T none)
        {
            if (keys == null || keys.Length == 0) return none;
            K[] s = (K[])keys.Clone();
            Array.Sort(s, (a, b) => at(a).CompareTo(at(b)));
            if (time <= at(s[0])) return val(s[0]);
            for (int i = 1; i < s.Length; i++)
                if (time <= at(s[i]))
                    return lerp(val(s[i - 1]), val(s[i]), (time - at(s[i - 1])) / (at(s[i]) - at(s[i - 1])));
            return val(s[s.Length - 1]);
        }
    }
}

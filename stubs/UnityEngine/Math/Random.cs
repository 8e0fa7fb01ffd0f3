// Stand-in for the engine's Random (UnityEngine): seedable random numbers from one System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // min inclusive, max exclusive; min when the range is empty.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        // Both ends inclusive.
        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, 16777217) / 16777216.0);

        // 0..1, both ends included.
        public static float value => Range(0f, 1f);

        public static Vector3 onUnitSphere
        {
            get
            {
                // Uniform on the sphere: height uniform in -1..1, angle uniform around it.
                float zz = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), s = Mathf.Sqrt(1f - zz * zz);
                return new Vector3(s * Mathf.Cos(a), s * Mathf.Sin(a), zz);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(Range(0f, 1f), 1f / 3f);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(Range(0f, 1f));
                return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
            }
        }

        // Hue, saturation and value each uniform in 0..1, alpha 1.
        public static Color ColorHSV() => Color.HSVToRGB(Range(0f, 1f), Range(0f, 1f), Range(0f, 1f));
    }
}

// Stand-in for the engine's RenderSettings and QualitySettings (UnityEngine): the scene's lighting, fog and shadow values.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    /// <summary>
    /// Plain statics, not tied to any scene, unlike the engine's, which follow the active scene.
    /// </summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }
}

// Stand-in for the engine's Light, Projector and their enums (UnityEngine): the values the game sets and reads.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
    }

    public class Projector : Behaviour
    {
        public float farClipPlane { get; set; } = 100f;
    }
}

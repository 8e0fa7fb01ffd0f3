// Stand-in for the engine's TouchPhase, Touch, KeyCode and Gyroscope (UnityEngine): the values Input hands out.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        // The device's orientation; the host sets it, a still device reads identity.
        public Quaternion attitude { get; set; } = Quaternion.identity;
    }
}

// Stand-in for the engine's Canvas, CanvasGroup, CanvasRenderer and text enums (UnityEngine): the values UI code sets; no layout
// or drawing happens.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        // There is no pending layout to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        private Color color = Color.white;

        public void SetAlpha(float alpha) => color.a = alpha;
        public void SetColor(Color color) => this.color = color;
        public Color GetColor() => color;
    }
}

// Stand-in for the engine's layout components and effects (UnityEngine.UI): the settings UI code writes; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public class Shadow : UIBehaviour
    {
    }

    public class Outline : Shadow
    {
    }
}

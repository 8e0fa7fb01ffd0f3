// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image and Text hold what UI code sets;
// nothing is drawn, and fades finish at once.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        private static Material defaultMaterial;
        private Material ownMaterial;

        // As the engine's, a graphic without its own material reads the shared default one.
        public virtual Material material { get => ownMaterial ?? (defaultMaterial ?? (defaultMaterial = new Material((Shader)null))); set => ownMaterial = value; }
        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;
        public HorizontalWrapMode horizontalOverflow { get; set; }

        // Lines as laid out; with no font to measure, only line breaks in the text start new lines.
        public TextGenerator cachedTextGenerator => new TextGenerator(text ?? string.Empty);
    }

    public struct UILineInfo
    {
        public int startCharIdx;
    }

    public class TextGenerator
    {
        public TextGenerator(string text)
        {
            var lines = new List<UILineInfo> { new UILineInfo { startCharIdx = 0 } };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lines.Add(new UILineInfo { startCharIdx = i + 1 });
                }
            }
            this.lines = lines;
        }

        public IList<UILineInfo> lines { get; }
    }
}

// Stand-in for TextMesh Pro's UI text (TMPro): the text, colour and font material UI code sets; nothing is rendered.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private Material shared;
        [NonSerialized] private Material instance;

        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        // Without a font set, the default font's material, made for this text.
        public Material fontSharedMaterial
        {
            get
            {
                if (shared == null)
                {
                    shared = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "LiberationSans SDF Material" };
                }
                return shared;
            }
            set => shared = value;
        }

        // The first read makes this text its own copy of the shared font material, as the engine does.
        public Material fontMaterial
        {
            get
            {
                if (instance == null || instance != fontSharedMaterial)
                {
                    instance = new Material(fontSharedMaterial) { name = fontSharedMaterial.name + " (Instance)" };
                    shared = instance;
                }
                return instance;
            }
            set
            {
                instance = value;
                shared = value;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

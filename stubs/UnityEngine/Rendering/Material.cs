// Stand-in for the engine's Material (UnityEngine): a shader reference and a dictionary of property values by property id.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Properties the game's shaders declare; HasProperty answers true for these and for any property given a value.
        private static readonly HashSet<string> common = new HashSet<string>
        {
            "_Color", "_MainTex", "_TintColor", "_Tint", "_AdditiveColor", "_RimColor", "_RimPower", "_GrayScale", "_GreyScale",
            "_EmissiveTex", "_EmissiveColor", "_EmissiveStrength", "_EmissiveStrengthNoon", "_Brightness"
        };

        // Each write replaces a table rather than changing it, so a copy made by Instantiate never shares changes.
        private Dictionary<int, object> values = new Dictionary<int, object>();
        private Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        private Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();

        // The renderer that made or was given this material as its own.
        [NonSerialized] internal Renderer owner;

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = source.values;
            offsets = source.offsets;
            scales = source.scales;
        }

        private static readonly int colorID = Shader.PropertyToID("_Color");
        private static readonly int mainTexID = Shader.PropertyToID("_MainTex");

        public Color color { get => GetColor(colorID); set => SetColor(colorID, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(mainTexID); set => SetTextureOffset(mainTexID, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(mainTexID); set => SetTextureScale(mainTexID, value); }

        public bool HasProperty(int nameID) => values.ContainsKey(nameID) || common.Contains(Shader.IDToName(nameID) ?? string.Empty);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => values = With(values, nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        // An unset colour reads white, the usual default of a shader's colour property.
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => values = With(values, nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        // Integer properties are floats on the shader side, as in the engine.
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetTextureOffset(int nameID, Vector2 value) => offsets = With(offsets, nameID, value);
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public Vector2 GetTextureOffset(int nameID) => offsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));

        public void SetTextureScale(int nameID, Vector2 value) => scales = With(scales, nameID, value);
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public Vector2 GetTextureScale(int nameID) => scales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));

        private static Dictionary<int, T> With<T>(Dictionary<int, T> table, int nameID, T value)
        {
            return new Dictionary<int, T>(table) { [nameID] = value };
        }
    }
}

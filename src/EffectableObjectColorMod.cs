using UnityEngine;

/// <summary>
/// One tint request on an object's renderers: a main colour, an additive colour, a rim and
/// grayscale, each applied only when its flag is set. The name is the key to replace or remove it;
/// a higher priority wins over lower ones. A value type, so a copy pushed stays as it was pushed.
/// </summary>
[System.Serializable]
public struct EffectableObjectColorMod
{
    public string name;
    public int priority;
    public bool changeMain;
    public Color main;
    public bool changeAdditive;
    public Color additive;
    public RimProperty rim;
    public bool grayScale;

    public EffectableObjectColorMod(string _name, bool _changeMain, Color _main, bool _changeAdditive, Color _additive)
    {
        name = _name;
        priority = 0;
        changeMain = _changeMain;
        main = _main;
        changeAdditive = _changeAdditive;
        additive = _additive;
        rim = new RimProperty();
        grayScale = false;
    }
}

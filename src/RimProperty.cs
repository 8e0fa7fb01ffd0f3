using UnityEngine;

/// <summary>
/// Rim light of a tint: its colour and power, used only when changeRim is set.
/// </summary>
[System.Serializable]
public struct RimProperty
{
    public bool changeRim;
    public Color rimColor;
    public float rimPower;

    public RimProperty(bool _changeRim, Color _rimColor, float _rimPower)
    {
        changeRim = _changeRim;
        rimColor = _rimColor;
        rimPower = _rimPower;
    }
}

using System.Collections.Generic;

/// <summary>
/// How one attribute of a character grows with upgrades: the value added at each upgrade level.
/// </summary>
[System.Serializable]
public class CharacterAttributeUpgradeData
{
    public CharacterAttributeName attributeName;
    public List<float> valuePerUpgrade = new List<float>();
}

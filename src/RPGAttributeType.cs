/// <summary>
/// Attribute indexes for Character.GetAttribute; magic is the elemental attack.
/// </summary>
public static class RPGAttributeType
{
    public const int magic = (int)CharacterAttributeName.ElementAttack;
}

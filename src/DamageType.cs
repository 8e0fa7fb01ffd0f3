/// <summary>
/// Attribute indexes for Character.GetAttribute by kind of damage; Special is elemental damage.
/// </summary>
public static class DamageType
{
    public const int Special = (int)CharacterAttributeName.ElementAttack;
}

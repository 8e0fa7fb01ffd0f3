/// <summary>
/// Attribute indexes for Character.GetAttribute: physical/elemental attack, crits and max HP.
/// </summary>
public static class CharacterAttributeType
{
    public const int AttackElementPhysical = (int)CharacterAttributeName.ElementAttack;
    public const int AttackCritChance = (int)CharacterAttributeName.CritChance;
    public const int AttackCritDamage = (int)CharacterAttributeName.CritDamage;
    public const int MaxHp = (int)CharacterAttributeName.Health;
}

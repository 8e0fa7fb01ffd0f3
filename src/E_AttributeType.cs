/// <summary>
/// Attribute indexes for Character.GetAttribute used by melee attackers.
/// </summary>
public static class E_AttributeType
{
    public const int charcter_Damage = (int)CharacterAttributeName.Attack;
    public const int charcter_AttackRange = (int)CharacterAttributeName.AttackRange;
    public const int charcter_AttackInterval = (int)CharacterAttributeName.AttackInterval;
}

/// <summary>
/// Attribute indexes of a zombie for Character.GetAttribute.
/// </summary>
public static class ZombieAttributeType
{
    public const int Defense = (int)CharacterAttributeName.Armor;
    public const int Speed = (int)CharacterAttributeName.MovementSpeed;
    public const int AttackSpeed = (int)CharacterAttributeName.attackSpeed;
    public const int AttackPower = (int)CharacterAttributeName.Attack;
    public const int AttackRange = (int)CharacterAttributeName.AttackRange;
}

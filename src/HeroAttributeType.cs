/// <summary>
/// Attribute indexes of a hero for Character.GetAttribute.
/// </summary>
public static class HeroAttributeType
{
    public const int AttackPower = (int)CharacterAttributeName.Attack;
    public const int MagicPower = (int)CharacterAttributeName.ElementAttack;
}

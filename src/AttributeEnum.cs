/// <summary>
/// Attribute indexes for Character.GetAttribute used by the chill and dance effects.
/// </summary>
public static class AttributeEnum
{
    public const int Speed = (int)CharacterAttributeName.MovementSpeed;
    public const int Defence = (int)CharacterAttributeName.Armor;
    public const int AttackInterval = (int)CharacterAttributeName.AttackInterval;
    public const int Element = (int)CharacterAttributeName.ElementAttack;
}

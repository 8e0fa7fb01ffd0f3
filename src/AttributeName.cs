/// <summary>
/// Attribute indexes for Character.GetAttribute, named as the effects and ball mods name them.
/// </summary>
public static class AttributeName
{
    public const int Speed = (int)CharacterAttributeName.MovementSpeed;
    public const int Attack = (int)CharacterAttributeName.Attack;
    public const int BaseAttack = (int)CharacterAttributeName.Attack;
    public const int ATK = (int)CharacterAttributeName.Attack;
    public const int def = (int)CharacterAttributeName.Armor;
    public const int Intelligence = (int)CharacterAttributeName.ElementAttack;
    public const int HP = (int)CharacterAttributeName.Health;
}

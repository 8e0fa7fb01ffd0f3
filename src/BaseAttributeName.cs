/// <summary>
/// Attribute indexes for Character.GetAttribute used by the exorcised effect.
/// </summary>
public static class BaseAttributeName
{
    public const int def = (int)CharacterAttributeName.Armor;
    public const int moveSpeed = (int)CharacterAttributeName.MovementSpeed;
    public const int atk = (int)CharacterAttributeName.Attack;
}

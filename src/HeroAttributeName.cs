/// <summary>
/// Attribute indexes of a hero for Character.GetAttribute; frost is the hero's elemental (ice) power.
/// </summary>
public static class HeroAttributeName
{
    public const int frost = (int)CharacterAttributeName.ElementAttack;
}

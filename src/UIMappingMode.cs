/// <summary>
/// Which HUD element a world position is mapped to, for items that fly to the HUD.
/// </summary>
public enum UIMappingMode
{
    HeroIcon,
    Engergy,
    None
}

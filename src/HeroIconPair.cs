/// <summary>
/// A hero of the battle deck and its icon on the battle screen.
/// </summary>
public class HeroIconPair
{
    public Hero hero;
    public UIHeroIconInBattle icon;
}

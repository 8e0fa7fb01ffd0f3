/// <summary>
/// A hero-use mode with two values, numbered 0 and 1 in declaration order.
/// </summary>
public enum UseHeroMode
{
    canUseAllHeros,
    canUseUnlockedHeroGradually
}

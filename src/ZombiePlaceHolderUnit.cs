/// <summary>
/// Which zombie, at which tier, stands in a place at one difficulty.
/// </summary>
[System.Serializable]
public class ZombiePlaceHolderUnit
{
    /// <summary>
    /// No zombie: its name is null.
    /// </summary>
    public static readonly ZombiePlaceHolderUnit None = new ZombiePlaceHolderUnit();

    public string zombieName;
    public int zombieTier = 1;
    public LevelDifficulty difficulty;
}

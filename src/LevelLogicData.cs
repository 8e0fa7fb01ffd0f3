/// <summary>
/// Phase setup of a level: per phase its duration, the enemy count below which it ends early and
/// the enemy count that starts the final rush.
/// </summary>
[System.Serializable]
public class LevelLogicData
{
    public int[] phaseDuration = new int[0];
    public int[] phaseLowEnemyThreshold = new int[0];
    public int[] finalRushEnemyAmountThreshold = new int[0];
    public Weather weather;
    public bool overrideCameraTransform;
    /// <summary>
    /// The stage's own lighting per moment of the day; without it the global presets are used.
    /// </summary>
    public LightingPresetPool lightingPresetPool;
}

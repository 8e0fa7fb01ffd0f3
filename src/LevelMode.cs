/// <summary>
/// The mode of a level. A map level is normal; adventure is the same mode under the name the
/// prebattle panel and the level-finish report read.
/// </summary>
public enum LevelMode
{
    normal,
    adventure = normal,
    story,
    stage,
    survival,
    weekly
}

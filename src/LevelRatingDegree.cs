/// <summary>
/// Difficulty rating of a level, ordered from easy up to insane.
/// </summary>
public enum LevelRatingDegree
{
    easy,
    normal,
    hard,
    insane
}

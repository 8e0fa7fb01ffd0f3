/// <summary>
/// Difficulty a level point is played at: normal, elite or solo.
/// </summary>
public enum LevelDifficulty
{
    normal,
    elite,
    solo
}

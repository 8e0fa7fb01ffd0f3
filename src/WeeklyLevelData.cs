/// <summary>
/// The weekly level of one weekday: its time of day (a DayMoment name) and its challenge.
/// </summary>
[System.Serializable]
public class WeeklyLevelData
{
    public string dayMoment;
    public LevelChallenge.Type challengeType;
}

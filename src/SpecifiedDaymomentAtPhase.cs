/// <summary>
/// The time of day a survival level switches to on entering a phase.
/// </summary>
[System.Serializable]
public class SpecifiedDaymomentAtPhase
{
    public int phase;
    public DayMoment moment;
}

/// <summary>
/// Time of day of a stage, parsed by name from level data.
/// </summary>
public enum DayMoment
{
    morning,
    noon,
    dusk,
    night,
    rainy
}

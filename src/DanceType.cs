/// <summary>
/// Dance variant; the value is the animator's DanceWay blend.
/// </summary>
public enum DanceType
{
    fancy
}

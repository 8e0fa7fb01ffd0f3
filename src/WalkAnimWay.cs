/// <summary>
/// Walk animation variant; the value is the animator's WalkWay blend.
/// </summary>
public enum WalkAnimWay
{
    normal,
    exorcised
}

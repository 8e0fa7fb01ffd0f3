/// <summary>
/// Hit animation variant; the value is the animator's HitWay blend.
/// </summary>
public enum HitAnimWay
{
    normal,
    longer
}

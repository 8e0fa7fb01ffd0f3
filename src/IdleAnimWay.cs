/// <summary>
/// Idle animation variant; the value is the animator's IdleWay blend.
/// </summary>
public enum IdleAnimWay
{
    normal,
    map
}

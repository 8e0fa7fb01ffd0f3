/// <summary>
/// How an ammo flies to its destination.
/// </summary>
public enum AmmoMode
{
    straight,
    bezier,
    keepDirection,
    Homeing
}

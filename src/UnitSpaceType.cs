/// <summary>
/// Where a unit stands, as flags: an attacker reaches a target when their flags share a bit.
/// </summary>
[System.Flags]
public enum UnitSpaceType
{
    ground = 1,
    air = 2
}

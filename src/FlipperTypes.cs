/// <summary>
/// Kind of a flipper paddle on the ship.
/// </summary>
public enum FlipperTypes
{
}

/// <summary>
/// Side of the ship an item sits on; StaffGameLogic casts slot indexes 0 and 1 to it.
/// </summary>
public enum ShipItemSlot
{
    left,
    right
}

/// <summary>
/// States of a piece of equipment: Init, Equipped, Unequipped or Broken.
/// </summary>
public enum EquipmentState
{
    Init,
    Equipped,
    Unequipped,
    Broken
}

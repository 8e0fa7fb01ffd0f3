using UnityEngine.EventSystems;

/// <summary>
/// A character wearing equipment (a shield, ...) that effects take off and put back.
/// </summary>
public interface IEquipmentOwner : IEventSystemHandler
{
    void UnequipAll();
    void EquipAll();
}

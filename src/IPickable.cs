using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An item collected when picked up, while it is pickable.
/// </summary>
public interface IPickable : IEventSystemHandler
{
    bool IsPickable { get; set; }
    void OnPickup();
}

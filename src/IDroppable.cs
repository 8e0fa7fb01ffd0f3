using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An item dropped into the battle, carrying an amount.
/// </summary>
public interface IDroppable : IEventSystemHandler
{
    void OnDrop(int amount);
}

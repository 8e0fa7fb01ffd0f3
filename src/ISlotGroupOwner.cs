using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A zombie given a group of slots (coordinates) to take its place in.
/// </summary>
public interface ISlotGroupOwner : IEventSystemHandler
{
    CoordinatesGroup SlotGroup { get; set; }
}

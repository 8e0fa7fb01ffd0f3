using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A piece of equipment that can be put back to its first state.
/// </summary>
public interface IEquipable : IEventSystemHandler
{
    void Reset();
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A ball part told whether its ball is a clone.
/// </summary>
public interface ISetClone : IEventSystemHandler
{
    void SetClone(bool clone);
}

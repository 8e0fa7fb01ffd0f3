using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Owner of a child trigger (GenericSubTrigger) that forwards what enters it.
/// </summary>
public interface ISubTriggerOwner : IEventSystemHandler
{
    void OnSubTriggerEnter(Collider other);
}

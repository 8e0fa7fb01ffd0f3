using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something with doors that open, or break when it is destroyed.
/// </summary>
public interface IDoorOwner : IEventSystemHandler
{
    void Open();
    void Break();
}

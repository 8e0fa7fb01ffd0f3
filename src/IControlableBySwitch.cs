using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something a switch turns on and off.
/// </summary>
public interface IControlableBySwitch : IEventSystemHandler
{
    void Toggle();
}

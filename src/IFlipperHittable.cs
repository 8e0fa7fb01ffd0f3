using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character the flippers can hit, unless told to ignore flipper hits for a while.
/// </summary>
public interface IFlipperHittable : IEventSystemHandler
{
    void ToggleIgnoreFlipperHit(bool ignore);
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Where a unit is: on the ground, in the air, or both (flags).
/// </summary>
public interface IUnitSpaceType : IEventSystemHandler
{
    UnitSpaceType GetUnitSpaceType { get; }
}

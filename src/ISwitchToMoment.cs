using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scenery (light, sky) that changes with the moment of the day.
/// </summary>
public interface ISwitchToMoment : IEventSystemHandler
{
    void SwitchToMoment(DayMoment moment, bool instantly);
}

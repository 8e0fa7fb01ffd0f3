using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that stimulators (bells, rings, ...) can draw to attack or move.
/// </summary>
public interface IStimulatable : IEventSystemHandler
{
    bool IsStimulated { get; }
    StimulationInfo CurrentStimulationInfo { get; }
    bool GetStimulated(StimulationInfo info);
    void StopStimulated(StimulationInfo info);
}

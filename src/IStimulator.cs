using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something that draws zombies to it (to attack it or move to it).
/// </summary>
public interface IStimulator : IEventSystemHandler
{
    GameObject GetGameObject();
    void Activate();
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character with rage levels (0 calm) that hits raise.
/// </summary>
public interface IEnragable : IEventSystemHandler
{
    int CurrentRageLevel { get; }
    void Enrage(int rageLevel);
}

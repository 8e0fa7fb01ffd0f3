using UnityEngine.EventSystems;

/// <summary>
/// Told when a charm (turning on its own side) starts and ends on its object.
/// </summary>
public interface ICharm : IEventSystemHandler
{
    void OnCharmStart();
    void OnCharmFinished();
}

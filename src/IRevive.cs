using UnityEngine.EventSystems;

/// <summary>
/// Brought back to life with a share of its max HP.
/// </summary>
public interface IRevive : IEventSystemHandler
{
    void Revive(float reviveHPMultiplier);
}

using UnityEngine.EventSystems;

/// <summary>
/// Told when its object dies (OnDeath) and when it leaves the battle (OnDisappear).
/// </summary>
public interface IDeath : IEventSystemHandler
{
    void OnDeath(int deadWay = 0, bool random = true);
    void OnDisappear();
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A surface on the ground (oil, water, ooze, ...): it has an id, a lifetime, can be switched on
/// and off and reacts to explosions.
/// </summary>
public interface IGroundSurface : IEventSystemHandler
{
    string ID { get; }
    void SetActive(bool active);
    void SetTime(float duration);
    void OnAffectedByExplosion(GameObject explosion);
    void OnAffectedByExplosion(ElementType elementType);
}

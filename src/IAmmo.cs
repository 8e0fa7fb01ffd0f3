using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A projectile fired by an owner that flies to a destination or at a target.
/// </summary>
public interface IAmmo : IHasOwner<Character>, IAttackTarget, IEventSystemHandler
{
    GameObject AttackTarget { get; }
    void MoveTo(Vector3 destination, float speed, float height = 10);
    void OnDeath(int deadWay = 0, bool random = true);
}

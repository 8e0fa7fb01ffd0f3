using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that attacks a target object.
/// </summary>
public interface IAttackable : IEventSystemHandler
{
    GameObject AttackTarget { get; }
    bool IsAttacking { get; set; }
    bool IsAttackable { get; set; }
    bool SetAttackTarget(GameObject target);
    void StopAttack();
}

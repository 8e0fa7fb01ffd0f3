using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something that can be given a target to attack (null clears it).
/// </summary>
public interface IAttackTarget : IEventSystemHandler
{
    bool SetAttackTarget(GameObject target);
}

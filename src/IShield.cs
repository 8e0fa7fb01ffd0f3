using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A stacked shield that gets the damage to its owner first and may reduce or absorb it.
/// </summary>
public interface IShield : IStackable, IEventSystemHandler
{
    void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner);
}

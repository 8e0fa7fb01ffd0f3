using UnityEngine.EventSystems;

/// <summary>
/// Receiver of damage dealt to an object.
/// </summary>
public interface IOnAppyDamage : IEventSystemHandler
{
    void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true);
}

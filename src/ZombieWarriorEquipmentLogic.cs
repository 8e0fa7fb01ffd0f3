/*
 * Equips the warrior's shield each time the component is enabled and resets it on disable, turning
 * itself off when no shield is assigned.
 */
using UnityEngine;
/// <summary>
/// Equipment owner.
/// </summary>
public class ZombieWarriorEquipmentLogic : EquipmentOwner
{
    public GameObject shieldInstance;

    private IEquipable shield;

    protected override void Awake()
    {
        base.Awake();

        if (shieldInstance != null)
        {
            shield = shieldInstance.GetComponent<IEquipable>();
        }
        else
        {
            // Disabling in Awake means OnEnable never runs, so Equip is never called without a
            // shield.
            this.enabled = false;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Equip(shield);
    }
    public override void OnDisable()
    {
        base.OnDisable();

        shield.Reset();
    }
}

/*
 * Turns the bell from the base bell skill into a guard turret whose range grows with level.
 * DecorateBell spawns the turret, swaps it in for the bell, shrinks the bell and passes on the
 * range and the poison flag. From level 3 poison is enabled, and from level 5 the bell's
 * stimulator is removed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_CannonGuard : Ultimate_Bell
{
    [Header("Cannon Guard")]
    public GameObject guard_prefab;

    public Vector3 guard_offset = new Vector3(0, 0.3f, 0);

    public float bell_scaleMultiplier = 0.7f;

    public int base_attackRange = 8;

    public int attackRangeIncrement = 2;

    [Header("Lvl 3-5 Poison Bullet")]
    public bool canAddPoisonEffect;

    [Header("Lvl 5+ Disable Stimulate")]
    public bool disableStimulator;

    private int AttackRange
    {
        get
        {
            // 8 at level 1 with the defaults, plus 2 per level: level 3 gives 8 + 2 × 2 = 12.
            return base_attackRange + (level - 1) * attackRangeIncrement;
        }
    }

    /// <summary>
    /// The placement preview radius matches the turret's attack range.
    /// </summary>
    protected override float Bell_PlaceHolder_Radius => AttackRange;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 3)
            {
                canAddPoisonEffect = true;
            }
            if (level >= 5)
            {
                disableStimulator = true;
            }
        }
    }

    protected override void DecorateBell(GameObject bell)
    {
        base.DecorateBell(bell);
        GameObject turret = Object.Instantiate(guard_prefab, bell.transform.position, guard_prefab.transform.rotation);
        turret.GetComponent<CannonGuard>().canAddSpecialEffect = this.canAddPoisonEffect;
        RingLogic ring = bell.GetComponent<RingLogic>();
        ring.ReplaceBell(turret, this.guard_offset, false);
        // Raises the ring's head transform one unit along its own up axis.
        ring.GetComponent<DamagableLogic>().headTransform.Translate(Vector3.up * 1f, Space.Self);
        // Moves the turret one level up in the hierarchy from the parent it has after ReplaceBell.
        turret.transform.SetParent(turret.transform.parent.parent);
        turret.GetComponent<CannonGuard>().attackRange = this.AttackRange;
        // With the default multiplier the bell shrinks to 0.7 of its current scale.
        bell.transform.localScale *= bell_scaleMultiplier;
        if (disableStimulator)
        {
            StimulatorLogic stimulator = bell.GetComponent<StimulatorLogic>();
            if (stimulator != null)
            {
                Destroy(stimulator);
            }
        }
    }
}

/*
 * Changes the bell that the base bell skill places, depending on level. From level 3 the ring gets
 * an area-damage multiplier. From level 5 the bell's visual is swapped for an oil barrel, which
 * receives a death event when the bell dies.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_BlackSmith : Ultimate_Bell
{
    [Header("Lvl 5 oil barrel")]
    public bool replaceBellWithOil;

    public GameObject barrel_oil_prefab;

    [Header("Lvl 3-5 aoe damage")]
    public float aoe_baseDamageMultiplier = 0.5f;

    public float aoe_damageIncrement = 0.5f;

    public float Aoe_damageMultiplier
    {
        get
        {
            if (level < 3)
            {
                return 0;
            }
            // Level 3 gives 0.5 and level 4 gives 0.5 + 1 × 0.5 = 1.0 with the defaults. Below
            // level 3 it is 0, which leaves AoE off.
            return aoe_baseDamageMultiplier + (level - 3) * aoe_damageIncrement;
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 5)
            {
                replaceBellWithOil = true;
            }
        }
    }

    protected override void DecorateBell(GameObject bell)
    {
        base.DecorateBell(bell);
        RingLogic ring = bell.GetComponent<RingLogic>();
        if (replaceBellWithOil)
        {
            GameObject barrel_oil_instance = Instantiate(barrel_oil_prefab, bell.transform.position, barrel_oil_prefab.transform.rotation);
            ring.ReplaceBell(barrel_oil_instance, Vector3.down * 1.2f, true);
            CapsuleCollider col = barrel_oil_instance.GetComponent<CapsuleCollider>();
            if (col != null)
            {
                col.radius = 1f;
            }
            // When the bell dies, the barrel is sent OnDeath too, unless it has already been
            // destroyed.
            bell.GetComponent<DamagableLogic>().delegateOnDeath += (obj) =>
            {
                if (barrel_oil_instance != null)
                {
                    ExecuteEvents.Execute(barrel_oil_instance, null, (IDeath x, BaseEventData y) => x.OnDeath(0, true));
                }
            };
        }
        ring.stimulateDamageMultiplier = Aoe_damageMultiplier;
        // The OR-assignment can only turn AoE on. A ring already set to AoE keeps it even when the
        // multiplier is 0.
        ring.doAoeDamage |= Aoe_damageMultiplier > 0;
    }
}

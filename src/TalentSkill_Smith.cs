/*
 * Smith-skill talents can change each bell ring the skill creates through DecorateBell. The oil
 * ring talent loads an oil barrel prefab in Start and drops it in End. While the prefab is loaded,
 * it swaps each ring's bell for a barrel, scales the ring's max HP by hpMultiplier, and makes the
 * barrel die when the ring dies.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentSkill_Smith : TalentSkill
{
    public TalentSkill_Smith()
    {
    }

    public virtual void DecorateBell(GameObject ring)
    {

    }
}

public class TalentSkill_Smith_OilRing : TalentSkill_Smith
{
    float hpMultiplier = 2f;
    GameObject barrel_oil_prefab;
    public string barrel_oil_prefab_path = "Prefabs/Props/NewProps/Barrels/prop_general_woodbarrel_oil_1";

    public TalentSkill_Smith_OilRing(Talent.SerializedData _data) : base()
    {
        this.data = _data;
        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.hpMultiplier)) this.hpMultiplier = 2f;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), (this.hpMultiplier - 1f) * 100);
        }
        catch (FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);

        if (this.barrel_oil_prefab == null)
        {
            this.barrel_oil_prefab = Resources.Load<GameObject>(this.barrel_oil_prefab_path);
        }
    }

    public override void End(UltimateSkill skill)
    {
        base.End(skill);

        this.barrel_oil_prefab = null;
    }

    public override void DecorateBell(GameObject ring)
    {
        base.DecorateBell(ring);

        // Before Start or after End, rings keep their normal bell.
        if (this.barrel_oil_prefab == null)
        {
            return;
        }

        GameObject barrel_oil_instance = GameObject.Instantiate(
            this.barrel_oil_prefab,
            ring.transform.position,
            this.barrel_oil_prefab.transform.rotation);

        RingLogic ringLogic = ring.GetComponent<RingLogic>();
        // The barrel takes the bell's place with an offset of 1.2 units down.
        ringLogic.ReplaceBell(barrel_oil_instance, Vector3.down * 1.2f, true);
        IHealth health = ring.GetComponent<IHealth>();
        // Max HP is scaled and rounded, e.g. 75 with a multiplier of 2 becomes 150.
        health.MaxHP = Mathf.RoundToInt(health.MaxHP * this.hpMultiplier);
        CapsuleCollider col = barrel_oil_instance.GetComponent<CapsuleCollider>();
        if (col != null)
        {
            col.radius = 1f;
        }


        // When the ring dies, the barrel is killed through IDeath.OnDeath. The null check skips a
        // barrel that is already destroyed.
        ring.GetComponent<DamagableLogic>().delegateOnDeath += (DamagableLogic obj) =>
        {
            if (barrel_oil_instance != null)
            {
                ExecuteEvents.Execute<IDeath>(barrel_oil_instance, null, (x, y) =>
                {
                    x.OnDeath(0, true);
                });
            }
        };
    }
}

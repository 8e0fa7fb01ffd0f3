/*
 * Runs a skill that scatters energy beans of a fixed value near the stage, one more bean per
 * level. From level 3 up it also adds a max-energy modifier to the player. The Level setter resets
 * the cooldown modifier to a per-level reduction. Each cast then adds a fixed increase to it, so
 * repeated use lengthens the cooldown. The skill ends after Duration.
 */
using System.Collections;
using UnityEngine;

public class UltimateSkill_FillEnergy : UltimateSkill
{
    [Header("Lvl 1-5 Fill Energy")]
    public GameObject collective_energy_prefab; // SKillable Bundle has energy bean 

    public int energyItem_baseAmount = 8;
    public int energyItem_amountIncrement = 1;
    public int energyItem_value = 10; // preset value in energy bundle
    
    /// <summary>
    /// With the defaults, level 1 gives 8 beans and level 5 gives 12.
    /// </summary>
    private int energyItemAmount
    {
        get { return energyItem_baseAmount + (level - 1) * energyItem_amountIncrement; }
    }

    [Header("Lvl 3-5 Add max energy")]
    public bool addMaxEnergy = false;

    public int cooldownReductionPerLevel = -3;
    public int cooldownIncrementForEachUse = 10;

    private AttributeModifier maxEnergymod;

    public int maxEnergy_Base = 10;
    public int maxEnergy_Increment = 10;

    /// <summary>
    /// With the defaults, level 3 gives 10 and level 5 gives 2 × 10 + 10 = 30; below level 3 it is
    /// 0.
    /// </summary>
    private int maxEnergyAmount
    {
        get
        {
            if (level < 3)
                return 0;
            return (level - 3) * maxEnergy_Increment + maxEnergy_Base;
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
            // Setting Level resets the modifier and discards the increases added by earlier casts;
            // e.g. level 5 gives 4 × -3 = -12.
            cooldownMod = (level - 1) * cooldownReductionPerLevel;

            if (level >= 3)
            {
                addMaxEnergy = true;
                maxEnergymod = new AttributeModifier(maxEnergyAmount, AttributeModifierAlgorithmType.Addition);
            }
        }
    }

    void Awake()
    {
        // Moves the last-use time 40% of coolDown into the past when the object awakes.
        lastUseSpellTime = Time.time - (coolDown * 0.4f);
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        cooldownMod += cooldownIncrementForEachUse;

        if (addMaxEnergy)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxEnergymod);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Beans are dropped around a point 15 units behind the stage origin, each at a random
        // horizontal spot within radius 2.
        Vector3 center = SingleInstance<BattleController>.Instance.CurrentStage.transform.position - Vector3.forward * 15f;

        for (int i = 0; i < energyItemAmount; i++)
        {
            Vector3 offset = CustomMethods.RandomHorizontalPointInsideUnit(center, 2f, 0f);
            GameObject beanObject = Instantiate(
                collective_energy_prefab, offset, collective_energy_prefab.transform.rotation
            );
            CollectiveItem bean = beanObject.GetComponent<CollectiveItem>();
            // fixAmount with an explicit amount gives every bean energyItem_value, whatever its
            // prefab holds.
            bean.fixAmount = true;
            bean.amount = energyItem_value;
            bean.OnDrop();
        }

        // The wait uses scaled time, so slow motion or a pause lengthens the skill.
        yield return new WaitForSeconds(Duration);
        CastSkillOver();
    }
}

/*
 * Drops explosive crates from the sky whenever the combo count lands on a multiple of a threshold,
 * and sets each crate's damage from the skill level. The threshold shrinks with level and with how
 * high the combo already is. From level 3 the class also supplies a magic boost value to its
 * attribute-boosting base class. Combo events are subscribed on enable and unsubscribed on
 * disable, after the base class's own handlers run.
 */
using UnityEngine;

public class PassiveSkill_ComboExplosiveCrate : PassiveSkill_BoostAttribute {
    public GameObject item_bomb_prefab;
    [Header("Combo Explosive Crate")]
    public int baseRequiredComboNum = 40;
    public int requiredComboNumReducePerLevel = -3;
    public int baseDamage = 100;
    public int damageIncrement = 100;

    public int kHighComboToThreshold = 40;
    public int maxHighComboReduction = 3;


    private int CrateDamage {
        get {
            return baseDamage + (level - 1) * damageIncrement;
        }
    }

    /// <summary>
    /// With the default fields at level 3, this gives 40 - 3 * 2 = 34. A combo of 80 takes a
    /// further 80 / 40 = 2 off, giving 32; that extra reduction never exceeds
    /// maxHighComboReduction.
    /// </summary>
    int RequiredComboNum (int combo) {
        int result = baseRequiredComboNum + requiredComboNumReducePerLevel * (Mathf.Min(maxLevel, level) - 1);
        result -= Mathf.Min(combo / kHighComboToThreshold, maxHighComboReduction);
        return result;
    }

    [Header("Lvl 3+ Magic Boost")]
    public int baseMagicBoost = 4;
    public int magicBoostIncrement = 4;
    protected override float ModifierValue {
        get {
            if (level < 3)
                return 0;
            // With the default fields, level 3 gives 4 and level 5 gives 12.
            return baseMagicBoost + (level - 3) * magicBoostIncrement;
        }
    }

    [Header("Lvl3+ double crates")]
    public float baseDoubleCrateChance = 0.2f;
    public float doubleCrateChanceIncrement = 0.07f;

    private float doubleCrateChance
    {
        get
        {
            return 0f; 
        }
    }

    [Header("Lvl5+ triple crates")]
    public float baseTripleCrateChance = 0.05f;

    private float tripleCrateChance
    {
        get
        {
            return 0f;
        }
    }


    protected override void OnEnable () {
        base.OnEnable();
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    protected override void OnDisable () {
        base.OnDisable();
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    private void ComboManager_OnComboAdded (int curCombo) {
        // The threshold is recomputed from the current combo. At level 3, a combo of 96 uses 32
        // and triggers, because 96 % 32 == 0.
        if (curCombo % RequiredComboNum(curCombo) == 0 && item_bomb_prefab != null) {
            int crateAmount = 1;
            // Triple is rolled first; double gets its own roll only when triple did not fire.
            if (tripleCrateChance > 0 && Random.Range(0f, 1f) < tripleCrateChance) {
                crateAmount = 3;
            }
            else if (doubleCrateChance > 0 && Random.Range(0f, 1f) < doubleCrateChance) {
                crateAmount = 2;
            }
            for (; crateAmount > 0; crateAmount--) {
                SpawnExplosiveCrate();
            }
        }
    }

    private void SpawnExplosiveCrate () {
        Vector3 spawnPos = Vector3.zero;
        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        // The crate lands near a random living zombie, offset by a random point up to one unit
        // away, or at a random spot in the main zone when no zombie is alive.
        if (stage.alivedZombies.Count > 0) {
            spawnPos = stage.alivedZombies[Random.Range(0, stage.alivedZombies.Count)].transform.position;
            spawnPos += UnityEngine.Random.onUnitSphere;
        }
        else {
            spawnPos = Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 4f);
        }

        // The crate appears 20 units above the chosen point.
        GameObject instance = Instantiate<GameObject>(item_bomb_prefab, spawnPos + Vector3.up * 20f, item_bomb_prefab.transform.rotation);
        ExplosivePropLogic explosive = instance.GetComponent<ExplosivePropLogic>();
        if (explosive != null) {
            CalculatedDamageData data = explosive.defaultDamageData;
            // With the default fields, this is 100 at level 1 and 300 at level 3.
            data.damage = CrateDamage;
            explosive.defaultDamageData = data;
        }
    }
}

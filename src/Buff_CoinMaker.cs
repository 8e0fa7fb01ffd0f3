/*
 * Grants gold and gem drops when enemies die during a battle, as a buff configured from JSON. Init
 * parses the tuning values, keeps the configured caps as bases and loads the three effect prefabs.
 * Run clears the per-run counters, scales the caps by level mode and subscribes to the death
 * event. Each death then goes through DropLoot until Stop unsubscribes and logs the totals. Init
 * must come before Run, and each Run needs a matching Stop to detach the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.Json;
using UnityEngine;
using Object = UnityEngine.Object;

public class Buff_CoinMaker : Buff
{
    /// <summary>
    /// Gold granted per drop before it is multiplied by the enemy tier.
    /// </summary>
    int gold_amount_perDrop = 20;
    /// <summary>
    /// Percent chance out of 100, compared against an integer roll from 0 to 100 inclusive.
    /// </summary>
    float gold_chance = 10;

    int gold_dropAmount_max = 50;
    /// <summary>
    /// The configured gold cap before scaling; Run restores gold_dropAmount_max from it so
    /// multipliers never compound across runs.
    /// </summary>
    int gold_dropAmount_max_base = 50;

    int gem_dropAmount_max = 1;
    float gem_chance_base = 0.1f;

    float gem_chance_max = 10;
    /// <summary>
    /// The configured gem chance cap before scaling, restored at each Run for the same reason.
    /// </summary>
    float gem_chance_max_base = 10;
    float gem_chance_growthPerKill = 0.02f;


    int gold_collected;
    int gem_collected;

    /// <summary>
    /// Sum of the tiers of qualifying kills rather than a plain kill count; it drives how gem
    /// chance grows.
    /// </summary>
    int enemy_killedAmount;

    /// <summary>
    /// When left as none, any enemy qualifies; otherwise only enemies carrying this effect can drop
    /// loot.
    /// </summary>
    BattleEffectName requiredEffectName = BattleEffectName.none;

    const string gold_fx_prefabPath = "Prefabs/Particles/Particle_BigCoin";
    const string gem_fx_prefabPath = "Prefabs/Particles/Particle_BigDiamond";
    const string firework_fx_prefabPath = "Prefabs/Particles/Particle_circusBarrel_Firework";

    GameObject gold_fx_prefab;
    GameObject gem_fx_prefab;
    GameObject firework_fx_prefab;

    public override bool Init(string data)
    {
        try
        {
            // Every value arrives as a string and is parsed per key; keys not matched below are
            // ignored.
            Dictionary<string, string> values =
                JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);

            foreach (KeyValuePair<string, string> item in values)
            {
                if (item.Key == "gold_amount" && !int.TryParse(item.Value, out gold_amount_perDrop))
                {
                    gold_amount_perDrop = 20;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                // Invariant culture makes a value such as 0.5 parse the same whatever the device
                // locale is.
                if (item.Key == "gold_chance" && !float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out gold_chance))
                {
                    gold_chance = 10f;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "gold_max" && !int.TryParse(item.Value, out gold_dropAmount_max))
                {
                    gold_dropAmount_max = 30;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "gem_chance" && !float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out gem_chance_base))
                {
                    gem_chance_base = 0.1f;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "gem_chance_max" && !float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out gem_chance_max))
                {
                    gem_chance_max = 10f;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "gem_chance_growth" && !float.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out gem_chance_growthPerKill))
                {
                    gem_chance_growthPerKill = 0.02f;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "gem_max" && !int.TryParse(item.Value, out gem_dropAmount_max))
                {
                    gem_dropAmount_max = 1;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
                if (item.Key == "effect" && !EnumExtensions.TryParseEnum(requiredEffectName, item.Value, out requiredEffectName))
                {
                    requiredEffectName = BattleEffectName.none;
                    Debug.LogError("There is some error while initializaing the buff coin maker.");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }

        // The bases are taken after parsing so that they hold the configured values, not the field
        // defaults.
        gold_dropAmount_max_base = gold_dropAmount_max;
        gem_chance_max_base = gem_chance_max;
        gold_fx_prefab = Resources.Load<GameObject>(gold_fx_prefabPath);
        gem_fx_prefab = Resources.Load<GameObject>(gem_fx_prefabPath);
        firework_fx_prefab = Resources.Load<GameObject>(firework_fx_prefabPath);
        return true;
    }

    public override void Run(GameObject buffOwner)
    {
        gold_collected = 0;
        gem_collected = 0;
        enemy_killedAmount = 0;
        gold_dropAmount_max = gold_dropAmount_max_base;
        gem_chance_max = gem_chance_max_base;

        // With no generation data, the caps stay at their base values.
        DynamicLevelGenerationData dynamicLevelGenerationData = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData;

        if (dynamicLevelGenerationData != null)
        {
            int multiplier = 1;

            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.stage)
            {
                multiplier = Mathf.Max(1, dynamicLevelGenerationData.vitalityCost);
            }
            else if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
            {
                // Integer division, floored at 1: survival tier 35 gives 3, so a gold cap of 50
                // becomes 150 and a gem chance cap of 10 becomes 30.
                multiplier = Mathf.Max(1, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier / 10);
            }

            gold_dropAmount_max *= multiplier;
            // The gem count cap is not scaled, only the gem chance ceiling.
            gem_chance_max *= multiplier;
        }

        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    public override void Stop()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;

        Debug.LogFormat("Buff Coinmaker stops. Dropped {0} gold and {1} gem.", gold_collected, gem_collected);
    }

    void DropLoot(DamagableLogic damagable)
    {
        if (damagable == null || damagable.gameObject == null)
        {
            return;
        }

        // Once both caps are reached, later deaths are ignored before any component lookups.
        if (gold_collected < gold_dropAmount_max || gem_collected < gem_dropAmount_max)
        {
            if (damagable.gameObject.HasLayer(GlobalSettings.enemyLayer) == true)
            {
                if (requiredEffectName != BattleEffectName.none)
                {
                    IEffectable effectable = damagable.GetComponent<IEffectable>();

                    if (effectable == null || !effectable.ContainsEffect(requiredEffectName))
                    {
                        return;
                    }
                }


                int tier = 1;

                IEvolvable evolvable = damagable.GetComponent<IEvolvable>();
                if (evolvable != null)
                {
                    tier = evolvable.Tier;
                    // Tier is clamped to 1 through 3, so it multiplies gold, gem chance and kill
                    // growth by at most three.
                    tier = Mathf.Clamp(tier, 1, 3);
                }

                enemy_killedAmount += tier;

                bool dropped = false;

                // The cap is checked before the amount is added, so the total can pass it: at 40
                // of 50, a tier 3 drop of 60 brings it to 100.
                if (gold_collected < gold_dropAmount_max && UnityEngine.Random.Range(0, 101) <= gold_chance)
                {
                    dropped = true;
                    int amount = gold_amount_perDrop * tier;
                    Vector3 pos = ObjectPhysicScale.GetGameObjectPhysicTop(damagable.gameObject);
                    GameObject fx_gold = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(gold_fx_prefab, pos);
                    fx_gold.GetComponent<CollectiveItem>().OnDrop(amount);
                    gold_collected += amount;

                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(firework_fx_prefab, pos);
                }

                // Worked case: base 0.1 at tier 2 gives 0.2, plus 50 kill weight times 0.02 gives
                // 1.2 percent, which is then limited by gem_chance_max.
                float gem_chance = gem_chance_base;
                gem_chance *= tier;
                gem_chance += enemy_killedAmount * gem_chance_growthPerKill;
                gem_chance = Mathf.Min(gem_chance_max, gem_chance);

                // A gem is only rolled when no gold dropped for this kill, so each death yields at
                // most one drop; the float roll covers 0 to 100.
                if (dropped == false && gem_collected < gem_dropAmount_max && UnityEngine.Random.Range(0, 100f) <= gem_chance)
                {
                    dropped = true;
                    Vector3 pos = ObjectPhysicScale.GetGameObjectPhysicTop(damagable.gameObject);
                    GameObject fx_gem = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(gem_fx_prefab, pos);
                    fx_gem.GetComponent<CollectiveItem>().OnDrop(1);
                    gem_collected += 1;

                    // The firework effect is spawned at the same top point as whichever drop was
                    // made.
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(firework_fx_prefab, pos);
                }

            }
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        DropLoot(sender);
    }
}

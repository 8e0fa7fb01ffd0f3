/*
 * Strikes a zombie with lightning each time the combo count reaches a multiple of a level-based
 * threshold. The strike deals element-scaled damage, then adds a shock effect if the zombie
 * survives. Setting Level turns on strongest-target selection from level 3 and a chance of triple
 * damage from level 5, and refreshes the shock duration. Combo events are subscribed only while
 * the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ComboLightningBolt : PassiveSkill {
    public GameObject fx_lightning_prefab;

    private CalculatedDamageData damageData;

    public DamageCalculator.Param damageParam;
    private BattleEffect.BasicParam shockEffect_param;

    [Header("Lvl 3+ Against strongest zombie first")]
    public bool againtStrongestZombie = false;

    [Header("Lvl 5+ Triple damage")]
    public bool canTripleDamage = false;
    public Weight executeZombieChance;

    public int baseRequiredComboNum = 30;
    public int requiredComboNumReducePerLevel = -3;
    public float baseDamageMultiplier = 2f;
    public float damageMultiplierIncrement = 0.4f;

    /// <summary>
    /// With the default fields, level 1 gives 2 and level 5 gives 3.6. The value is written into
    /// damageParam.elementMultiplier before each hit.
    /// </summary>
    private float DamageMultiplier {
        get {
            return baseDamageMultiplier + (level - 1) * damageMultiplierIncrement;
        }
    }

    [Header("Shock")]
    public float baseShockDuration = 3f;
    public float shockDurationIncrement = 1f;
    /// <summary>
    /// With the default fields, level 1 gives 3 s and level 3 gives 5 s.
    /// </summary>
    private float ShockDuration {
        get {
            return baseShockDuration + (level - 1) * shockDurationIncrement;
        }
    }

    /// <summary>
    /// The level is capped at maxLevel here. With the default fields, level 5 gives 30 - 3 * 4 =
    /// 18, so lightning falls on combos 18, 36, 54 and so on.
    /// </summary>
    private int RequiredComboNum {
        get {
            return baseRequiredComboNum + requiredComboNumReducePerLevel * (Mathf.Min(maxLevel, level) - 1);
        }
    }

    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            if (level >= 3) {
                againtStrongestZombie = true;
            }
            if (level >= 5) {
                canTripleDamage = true;
            }
            // The shock param is refreshed only here, so a new ShockDuration takes effect when
            // Level is assigned.
            shockEffect_param.duration = ShockDuration;
        }
    }

    private void OnEnable () {
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    private void OnDisable () {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    private void ComboManager_OnComboAdded (int curCombo) {
        if (curCombo % RequiredComboNum == 0 && fx_lightning_prefab != null) {
            GameObject zombie = null;
            if (againtStrongestZombie) {
                // Starting from 0 means only zombies with positive HP can be picked. On a tie the
                // first zombie in the list wins, and with no living zombies the target stays null.
                int maxHP = 0;
                foreach (var item in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
                    IHealth health = item.GetComponent<IHealth>();
                    if (health.CurrentHP > maxHP) {
                        zombie = item;
                        maxHP = health.CurrentHP;
                    }
                }
            }
            else {
                zombie = CustomMethods.GetRandomItemFromList<GameObject>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies);
            }
            if (zombie != null) {
                SpawnLightning(zombie);
            }
        }
    }

    private void SpawnLightning (GameObject zombie) {
        Vector3 spawnPos = zombie.transform.position;
        // Places the effect just above ground level instead of at the zombie's height.
        spawnPos.y = 0.1f;
        GameObject instance = Instantiate<GameObject>(fx_lightning_prefab, spawnPos, fx_lightning_prefab.transform.rotation);

        if (instance != null) {
            IHealth health = zombie.GetComponent<IHealth>();
            // A zombie that is already dead gets the visual strike but no damage or shock.
            if (health.IsDead == false) {
                damageParam.elementMultiplier = DamageMultiplier;

                Character zombieOwner = null;
                var zombieContainer = zombie.GetComponent<IAttributeContainerReference<Character>>();
                if (zombieContainer != null) {
                    zombieOwner = zombieContainer.GetClassInstance();
                }

                float tripleDamageMultiplier = 1f;
                if (canTripleDamage) {
                    // Integer Range excludes its upper bound, so the roll is 0 to 100. The result
                    // is reported back to the Weight through OnSuccess or OnFail.
                    int value = Random.Range(0, 101);
                    if (executeZombieChance.CompareValue(value)) {
                        executeZombieChance.OnSuccess();
                        tripleDamageMultiplier = 3f;
                    }
                    else {
                        executeZombieChance.OnFail();
                    }
                }

                // The 3x multiplier goes into the damage calculation as its third argument,
                // together with the owner, the zombie's Character and damageParam.
                damageData = DamageCalculator.Calculate(owner, zombieOwner, tripleDamageMultiplier, this.gameObject, damageParam);
                ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (receiver, eventData) => {
                    receiver.OnApplyDamage(damageData, true);
                });

                // Checked again after the hit, so a zombie this bolt killed gets no shock.
                if (health.IsDead == false) {
                    BattleEffect shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockEffect_param, owner);
                    ExecuteEvents.Execute<IEffectable>(zombie, null, (receiver, eventData) => {
                        receiver.Add(shockEffect);
                    });
                }
            }
        }
    }
}

/*
 * A passive skill that, after an initial delay, repeatedly runs a blizzard for as long as the
 * component is enabled. Each blizzard shows a reusable instance placed relative to the stage and
 * chills every living zombie. It also chills zombies activated during the blizzard through an
 * event subscription that is held only for the duration. Damage ticks on fire-element zombies run
 * alongside. The level drives the pause between blizzards, the chill degree and the damage.
 * OnDisable drops the event subscription so an interrupted blizzard leaves no handler behind.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class PassiveSkill_Blizzard : PassiveSkill
{
    public GameObject blizzardPrefab;
    GameObject blizzardInstance;

    BattleEffect.BasicParam chillParam;

    public float blizzardIntervalBase = 36f;
    public float blizzardIntervalReduction = -4f;
    public float chillEffect_baseDegree = 0.75f;
    public float chillEffect_Incremeent = -0.05f;
    public float initBlizzardDelay = 10f;
    public float blizzardDuration = 6f;

    CalculatedDamageData damageData;
    public float baseDamageMultiplier = 2f;
    public float damageIncrement = 1f;
    [Header("Lvl3+ Damage Fire Enemies")]
    public bool dealDamageToFireEnemies = false;

    /// <summary>
    /// Shortens by four seconds per level with the defaults: level 1 gives 36, level 3 gives 28 and
    /// level 10 gives 0.
    /// </summary>
    float BlizzardInterval
    {
        get
        {
            return (blizzardIntervalBase + (level-1) * blizzardIntervalReduction);
        }
    }

    /// <summary>
    /// Level 1 gives 0.75 and level 3 gives 0.65 with the defaults.
    /// </summary>
    float ChillEffect_degree
    {
        get
        {
            return (chillEffect_baseDegree + (level-1) * chillEffect_Incremeent);
        }
    }

    /// <summary>
    /// Anchored at level 3, where it equals baseDamageMultiplier; level 5 gives 4 with the
    /// defaults.
    /// </summary>
    float DamageMultiplier
    {
        get
        {
            return baseDamageMultiplier +  (level - 3) * damageIncrement;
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
            // The flag is only ever switched on here, so lowering the level later does not clear
            // it.
            if(level >= 3)
            {
                dealDamageToFireEnemies = true;
            }
        }
    }

    void OnEnable()
    {
        StartCoroutine(BlizzardCoroutine());
    }

    void OnDisable()
    {
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    IEnumerator BlizzardCoroutine()
    {
        yield return new WaitForSeconds(initBlizzardDelay);

        // Set once after the first delay, so level changes after that point do not alter the chill
        // degree or duration.
        chillParam.initDegree = ChillEffect_degree;
        chillParam.duration = blizzardDuration;

        // The loop checks enabled only between waits, so disabling the component ends the cycle
        // after the current wait.
        while (enabled)
        {
            // The blizzard object is created once and then reused by showing and hiding it.
            if(blizzardPrefab != null && blizzardInstance == null)
            {
                blizzardInstance = Instantiate(blizzardPrefab);
            }
            if(blizzardInstance != null)
            {
                blizzardInstance.transform.position = blizzardPrefab.transform.position +
                                                        BattleController.Instance.CurrentStage.transform.position;
                blizzardInstance.SetActive(true);
            }

            foreach (GameObject z in BattleController.Instance.CurrentStage.alivedZombies)
            {
                AddChillEffect(z);
            }

            StartCoroutine(BlizzardDamageCoroutine(blizzardDuration));

            // Subscribed only for the blizzard's duration and removed after the wait, so
            // late-spawning zombies are chilled only while it lasts.
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

            if (dealDamageToFireEnemies)
            {
                //calculate damage
                damageData.damage = (int)(owner.GetAttribute(DamageType.Special).CurrentValue * DamageMultiplier);
            }

            yield return new WaitForSeconds(blizzardDuration);

            if(blizzardInstance != null)
            {
                blizzardInstance.SetActive(false);
            }
            ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;

            yield return new WaitForSeconds(BlizzardInterval);
        }
    }

    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        AddChillEffect(zombie.gameObject);
    }

    void AddChillEffect(GameObject zombie)
    {
        BattleEffectChill chillEffect = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
        if (chillEffect != null)
        {
            // Each pooled chill effect is allowed to upgrade into a freeze.
            chillEffect.canUpgradeToFreeze = true;

            ExecuteEvents.Execute<IEffectable>(zombie, null,
                                                (x, y) => x.Add(chillEffect, false));
        }
    }

    /// <summary>
    /// One tick per second: a duration of 6 gives six ticks, the first of them immediately. Each
    /// tick damages every living zombie whose element is Fire.
    /// </summary>
    IEnumerator BlizzardDamageCoroutine(float duration)
    {
        while (duration > 0)
        {
            if (BattleController.Instance.CurrentStage != null)
            {
                for (int i = 0; i < BattleController.Instance.CurrentStage.alivedZombies.Count; i++)
                {
                    GameObject zombie = BattleController.Instance.CurrentStage.alivedZombies[i];
                    IElemental elemental = zombie.GetComponent<IElemental>();
                    if(elemental != null && elemental.GetElement() == ElementType.Fire)
                    {
                        ExecuteEvents.Execute<IOnAppyDamage>(zombie, null,
                                (x, y) => x.OnApplyDamage(damageData, true));
                    }
                }
            }

            yield return new WaitForSeconds(1);
            duration--;
        }
    }
}

/*
 * Deals damage at a fixed interval to the heroes and to every living zombie while the component is
 * enabled. OnEnable starts a timer coroutine that waits for the battle to begin and then launches
 * a separate damage pass each calculateInterval seconds. The Level setter caches the flat damage
 * values each pass reads, while the zombie scaling is read live from the owner's element attack. A
 * pass hits the current hero or all heroes first, then walks the alive zombie list one zombie per
 * frame, adding per-debuff bonuses from level 3 and a hit stun at level 5, and it never hits
 * Nature-element heroes or zombies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_HalfLife : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseDamagePerInterval;
    public float damagePerIntervalPerLevel;
    public float baseZombieScalingDamage;
    public float zombieScalingDamage;
    public bool dealDamageToAllHeroes;
    public bool canKillInactiveHeroes;
    public bool canKillPrimaryHero;
    public AudioClip[] audio_hit;
    public float calculateInterval = 10f;
    [Header("Level 3-5")]
    public float baseExtraDamagePerEffect;
    public float extraDamagePerDebuffPerEffect;
    public float baseExtraZombieScalingDamage;
    public float extraZombieScalingDamage;
    [Header("Level 5")]
    public float HPBelowHitStunRequirement;
    public float hitstunTime;
    [Header("FX")]
    public GameObject hitFX;
    public Vector3 spawnOffset;
    public GameObject clockPrefab;
    protected Image clockImage;
    protected float calculatedDamagePerInterval;
    protected float calculatedDamagePerEffect;
    protected float calculatedZombieDamageScaling
    {
        get
        {
            // Flat zombie bonus scaled by the owner's element attack. For example, base 2, per-level 1,
            // Level 3 and element attack 10 give (2 + 1 * 2) * 10 = 40.
            return (baseZombieScalingDamage + zombieScalingDamage * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }
    /// <summary>
    /// Per-debuff counterpart of the zombie scaling, zero below level 3; at level 3 the per-level
    /// term drops out, so only the base is multiplied by the element attack.
    /// </summary>
    protected float calculatedZombieDamageScalingPerEffect
    {
        get
        {
            if (Level >= 3)
            {
                return (baseExtraZombieScalingDamage + extraZombieScalingDamage * (Level - 3)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
            }
            return 0f;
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
            // Only this setter fills the two cached damage fields, so they stay zero until Level
            // is assigned. For example, base 10, per-level 5 and level 3 give 10 + 5 * 2 = 20.
            calculatedDamagePerInterval = baseDamagePerInterval + damagePerIntervalPerLevel * (value - 1);
            if (Level >= 3)
            {
                // Counted from level 3, so level 3 uses the base alone and level 5 adds two steps.
                calculatedDamagePerEffect = baseExtraDamagePerEffect + extraDamagePerDebuffPerEffect * (value - 3);
            }
            else
            {
                calculatedDamagePerEffect = 0f;
            }
        }
    }
    protected void OnEnable()
    {
        StartCoroutine(dealDamageCoroutine());
    }

    protected void OnDisable()
    {
        // Stops the timer loop and any damage pass still in progress; OnEnable starts a new timer
        // each time, so an old one left running would double the hits.
        StopAllCoroutines();
        if (clockImage != null)
        {
            clockImage.gameObject.SetActive(false);
        }
    }

    protected void createUIObject()
    {
        if (clockImage == null)
        {
            clockImage = Instantiate(clockPrefab, SingleInstance<BattleUILogic>.Instance.transform, true).GetComponent<Image>();
        }
        clockImage.rectTransform.anchoredPosition = new Vector2(0f, 525f);
        clockImage.gameObject.SetActive(true);
    }

    protected IEnumerator dealDamageCoroutine()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        // The first pass fires one full interval after the battle begins, not at once.
        float timer = calculateInterval;
        while (true)
        {
            if (timer <= 0f)
            {
                timer = calculateInterval;
                // Each pass runs as its own coroutine, so a pass that spreads over many frames
                // does not hold back the countdown.
                StartCoroutine(dealDamage());
            }
            timer -= Time.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator dealDamage()
    {
        CalculatedDamageData damageData = default(CalculatedDamageData);
        // Heroes get this interval damage alone, because the zombie scaling is only added after
        // the hero calls below.
        damageData.damage = (int)calculatedDamagePerInterval;
        damageData.source =Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;
        if (dealDamageToAllHeroes)
        {
            dealDamageToAll(damageData);
        }
        else
        {
            dealDamageToCurrentHero(damageData);
        }
        damageData.damage += (int)calculatedZombieDamageScaling;
        // Restored before each zombie so one zombie's debuff bonus never carries over to the next.
        int damageInit = damageData.damage;
        List<GameObject> zombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        // Count is read on each iteration of a live list while the loop yields between zombies, so
        // zombies added or removed during a pass change how far it goes.
        for (int i = 0; i < zombies.Count; i++)
        {
            if (zombies[i] != null)
            {
                damageData.damage = damageInit;
                ZombieLogic zombieLogic = zombies[i].GetComponent<ZombieLogic>();
                if (zombieLogic != null && zombieLogic.ZombieInstance.Element != ElementType.Nature)
                {
                    if (Level >= 3)
                    {
                        // Counts effects whose sender is set and is not a zombie. For example,
                        // per-effect 4 plus per-effect scaling 6 with two such effects adds 20.
                        damageData.damage += (int)((calculatedDamagePerEffect + calculatedZombieDamageScalingPerEffect) * getDebuffCount(zombieLogic.GetComponent<IEffectable>().List));
                        // Float division of current by max HP; with a threshold of 0.3, a zombie
                        // at 25 of 100 HP (0.25) is stunned.
                        if (Level >= 5 && (float)zombieLogic.ZombieInstance.MyHealth.CurrentHP / zombieLogic.ZombieInstance.MyHealth.MaxHP <= HPBelowHitStunRequirement)
                        {
                            ExecuteEvents.Execute<IFaintable>(zombies[i], null, delegate (IFaintable x, BaseEventData y)
                            {
                                x.EnterHitRecovery(hitstunTime, HitDegree.mid, HitAnimWay.normal, true);
                            });
                        }
                    }
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, zombies[i].transform.position + spawnOffset, Quaternion.identity);
                    // The handler runs inside Execute, so it sees the damage value set for this
                    // zombie.
                    ExecuteEvents.Execute<IOnAppyDamage>(zombies[i], null, delegate (IOnAppyDamage x, BaseEventData y)
                    {
                        x.OnApplyDamage(damageData, true);
                    });
                    AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hit, false);
                }
                // Waits a frame only after a non-null entry, spreading a pass over one zombie per
                // frame.
                yield return null;
            }
        }
    }

    private void dealDamageToAll(CalculatedDamageData damageData)
    {
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (hero.Element != ElementType.Nature && !hero.MyHealth.IsDead)
            {
                // A hero whose HP would fall to zero or below is first set to 1 HP; if the flags
                // forbid killing that hero, the hit is then skipped and it stays at 1. For
                // example, HP 15 against 20 damage leaves HP 1, and if killing is allowed the full
                // 20 is still applied to that 1 HP.
                if (hero.MyHealth.CurrentHP <= damageData.damage)
                {
                    hero.MyHealth.CurrentHP = 1;
                    // Inactive heroes are the ones that are not the current player's current hero.
                    if (!canKillInactiveHeroes && hero != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
                    {
                        continue;
                    }
                    if (!canKillPrimaryHero && hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
                    {
                        continue;
                    }
                }
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, hero.MyGameObject.transform.position + spawnOffset, Quaternion.identity);
                ExecuteEvents.Execute<IOnAppyDamage>(hero.MyGameObject, null, delegate (IOnAppyDamage x, BaseEventData y)
                {
                    x.OnApplyDamage(damageData, true);
                });
            }
        }
    }

    private void dealDamageToCurrentHero(CalculatedDamageData damageData)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element != ElementType.Nature && !Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.IsDead)
        {
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP <= damageData.damage)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP = 1;
                // Only canKillPrimaryHero applies here, since this path hits the current hero
                // alone.
                if (!canKillPrimaryHero)
                {
                    return;
                }
            }
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.transform.position + spawnOffset, Quaternion.identity);
            ExecuteEvents.Execute<IOnAppyDamage>(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, delegate (IOnAppyDamage x, BaseEventData y)
            {
                x.OnApplyDamage(damageData, true);
            });
        }
    }

    /// <summary>
    /// An empty list gives 0, so a zombie without such effects gets no per-effect bonus.
    /// </summary>
    protected int getDebuffCount(List<BattleEffect> list)
    {
        int num = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Sender != null && !(list[i].Sender is Zombie))
            {
                num++;
            }
        }
        return num;
    }
}

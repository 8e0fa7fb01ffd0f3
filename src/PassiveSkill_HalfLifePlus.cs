/*
 * Deals damage at a fixed interval to every living zombie, scaling each hit by that zombie's
 * remaining share of HP. OnEnable starts a timer coroutine that waits for the battle to begin and
 * then launches a separate damage pass every calculateInterval seconds, and the Level setter
 * caches the flat values each pass reads. Each pass walks the alive zombie list one zombie per
 * frame, adds per-debuff bonuses from level 3 and stuns low-HP zombies at level 5. It then
 * multiplies the total by a factor drawn from hpProportion and damageProportion. No hero is hit,
 * and zombies of any element are hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_HalfLifePlus : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseDamagePerInterval;
    public float damagePerIntervalPerLevel;
    public float baseZombieScalingDamage;
    public float zombieScalingDamage;
    /// <summary>
    /// Together with damageProportion, maps a zombie's current-to-max HP share to a damage
    /// multiplier in getDamageProportion.
    /// </summary>
    public Vector2 hpProportion;
    public Vector2 damageProportion;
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
            return (baseZombieScalingDamage + zombieScalingDamage * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }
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
            // Cached values are set only here, so they stay zero until Level is assigned; the
            // per-effect term counts levels from 3.
            calculatedDamagePerInterval = baseDamagePerInterval + damagePerIntervalPerLevel * (value - 1);
            if (Level >= 3)
            {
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
        // The countdown starts only once the battle has begun, and the first pass lands one full
        // interval later.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        float timer = calculateInterval;
        while(true)
        {
            if (timer <= 0)
            {
                timer = calculateInterval;
                StartCoroutine(dealDamage());
            }
            timer -= Time.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator dealDamage()
    {
        CalculatedDamageData damageData = new CalculatedDamageData();
        damageData.damage = (int)calculatedDamagePerInterval;
        damageData.source = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;
        // This base value is the same for every zombie and is restored before each one, so debuff
        // bonuses never pile up across zombies.
        damageData.damage += (int)calculatedZombieDamageScaling;
        int damageInit = damageData.damage;
        List<GameObject> zombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        for (int i = 0; i < zombies.Count; i++)
        {
            if (zombies[i] != null)
            {
                damageData.damage = damageInit;
                ZombieLogic zombieLogic = zombies[i].GetComponent<ZombieLogic>();
                if (zombieLogic != null)
                {
                    // Read before this pass's hit lands, so the stun check and the damage
                    // multiplier both use the HP share from before the hit.
                    float hpPercent = (float)zombieLogic.ZombieInstance.MyHealth.CurrentHP / zombieLogic.ZombieInstance.MyHealth.MaxHP;
                    if (Level >= 3)
                    {
                        damageData.damage += (int)((calculatedDamagePerEffect + calculatedZombieDamageScalingPerEffect) * getDebuffCount(zombieLogic.GetComponent<IEffectable>().List));
                        if (Level >= 5 && hpPercent <= HPBelowHitStunRequirement)
                        {
                            ExecuteEvents.Execute<IFaintable>(zombies[i], null, delegate (IFaintable x, BaseEventData y)
                            {
                                x.EnterHitRecovery(hitstunTime, HitDegree.mid, HitAnimWay.normal, true);
                            });
                        }
                    }
                    // Applied last, so the debuff bonus is scaled too, and the cast truncates. For
                    // example, 30 damage with a 1.5 multiplier gives 45.
                    damageData.damage = (int)(damageData.damage * getDamageProportion(hpPercent));
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, zombies[i].transform.position + spawnOffset, Quaternion.identity);
                    ExecuteEvents.Execute<IOnAppyDamage>(zombies[i], null, delegate (IOnAppyDamage x, BaseEventData y)
                    {
                        x.OnApplyDamage(damageData, true);
                    });
                    AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hit, false);
                }
                // Yields only after non-null entries, so a pass spreads over one zombie per frame.
                yield return null;
            }
        }
    }

    protected float getDamageProportion(float currentHPPercent)
    {
        // InverseLerp clamps the HP share to 0..1 between hpProportion.x and .y, then Lerp picks
        // the matching multiplier. For example, with hpProportion (0.2, 1) and damageProportion
        // (2, 1), a share of 0.6 gives t = 0.5 and a 1.5 multiplier, and any share at or below 0.2
        // gives 2.
        return Mathf.Lerp(damageProportion.x, damageProportion.y, Mathf.InverseLerp(hpProportion.x, hpProportion.y, currentHPPercent));
    }

    protected int getDebuffCount(List<BattleEffect> list)
    {
        int result = 0;
        for (int i = 0; i < list.Count; i++)
        {
            // Counts only effects whose sender is set and is not a zombie; an empty list gives 0.
            if (list[i].Sender != null && !(list[i].Sender is Zombie))
            {
                result++;
            }
        }
        return result;
    }
}

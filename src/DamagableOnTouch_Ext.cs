/*
 * Damages whatever it touches and layers extra results onto each hit: hit sound, element-based
 * damage for zombies, hit FX, hit stun, a pooled battle effect and an attribute modifier.
 * TouchTarget is the single entry point for all of these. When tick damage is on, it also records
 * the target and starts tickTargets, which re-runs TouchTarget on every recorded target at a fixed
 * rate until the list empties. OnTriggerExit hands leaving objects to TargetLeaves, which drops
 * them from the list and takes back the modifier. internalTimerActive keeps one tick coroutine at
 * a time, and OnDisable resets both the list and that flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTouch_Ext: DamagableOnTouch
{
    [Header("Effect")]
    public ElementType elementType;
    public BattleEffectName additionalEffect = BattleEffectName.none;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public bool ignoreSuicideBombs;
    public AudioClip[] audio_hitAudio;

    [Header("Hit Stun")]
    public bool appliesHitStun;
    public float hitStunDuration;
    /// <summary>
    /// Fraction of max HP, compared against CurrentHP/MaxHP; when hitStunHasHPRequirement is set,
    /// the stun only lands at or below it.
    /// </summary>
    public float hpRequirement;
    public bool hitStunHasHPRequirement;

    [Header("Tick Damage")]
    public bool dealsDamageOnTick;
    /// <summary>
    /// Ticks per second; 0 makes the tick interval 1e10 seconds, so recorded targets are in effect
    /// never re-hit.
    /// </summary>
    public float ticksPerSecond;

    [Header("Modifier")]
    public bool appliesModifier;
    public CharacterAttributeModifier attributeModifierData;
    /// <summary>
    /// Holds the modifier last taken from attributeModifierData.Mod by applyModifier or
    /// removeModifier.
    /// </summary>
    protected AttributeModifier attributeModifier;

    [Header("FX")]
    public bool spawnHitFX;
    public GameObject hitFX;
    public Vector3 spawnOffset;
    public Vector3 spawnRotation;

    private float internalTickTimer = 0;
    /// <summary>
    /// True while tickTargets is running; TouchTarget checks it so that a second coroutine is not
    /// started.
    /// </summary>
    private bool internalTimerActive = false;

    /// <summary>
    /// Targets re-hit by tickTargets; filled only when dealsDamageOnTick is set, and TouchTarget
    /// adds each one at most once.
    /// </summary>
    protected List<GameObject> objectsInTrigger = new List<GameObject>();

    public void clearTargets()
    {
        objectsInTrigger.Clear();
    }

    /// <summary>
    /// Emptying the list and clearing the flag lets the first touch after re-enabling start a fresh
    /// tick coroutine.
    /// </summary>
    protected new void OnDisable()
    {
        objectsInTrigger.Clear();
        internalTimerActive = false;
    }

    protected override void TouchTarget(GameObject target)
    {
        if (target == null) // 避免目标突然被销毁造成调用为空
        {
            return;
        }

        if (this.ignoreSuicideBombs && target.GetComponent<SuicideBomberMove>() != null)
        {
            return;
        }

        if (audio_hitAudio != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hitAudio, false);
        }


        // Zombies get damage recomputed from elementType, defaultDamage and the defender's
        // Character, which is null when it has no attribute container reference; every other
        // target receives calculatedDamageData unchanged.
        if (target.CompareTag(GlobalSettings.tag_zombie))
        {
            Character defender = null;
            var zh = target.GetComponent<IAttributeContainerReference<Character>>();
            if(zh != null)
            {
                defender = zh.GetClassInstance();
            }

            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                x.OnApplyDamage(DamageCalculator.PropCalculate(elementType, defaultDamage, defender, calculatedDamageData.source), true)
            );
        }
        else
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(calculatedDamageData, true));

        var targetHealth = target.GetComponent<IHealth>();

        if (spawnHitFX)
        {
            if (hitFX != null && targetHealth != null && !targetHealth.IsDead)
            {
                spawnFX(target);
            }
            else
            {
                Debug.LogFormat("{0} [Damagable On Touch] tried to spawn a null Prefab object for its hitFX, make sure you set it. or set spawnHitFX to false.", gameObject.name);
            }
        }

        if (appliesHitStun && targetHealth != null)
        {
            if (hitStunHasHPRequirement)
            {
                // The float cast keeps the ratio fractional; e.g. 30 of 100 HP gives 0.3, which
                // passes an hpRequirement of 0.5.
                if (((float)targetHealth.CurrentHP) / targetHealth.MaxHP <= hpRequirement)
                {
                    ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(this.hitStunDuration, HitDegree.mid, HitAnimWay.normal, true));
                }
            }
            else
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(this.hitStunDuration, HitDegree.mid, HitAnimWay.normal, true));
            }
        }

        // A pooled effect is fetched only if the target has an IEffectable handler, and it is
        // given this component's effectParam.
        if (this.additionalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target) == true)
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(this.additionalEffect, owner);
            if (this.freezeIfChilled && effect is BattleEffectChill)
            {
                (effect as BattleEffectChill).currentFrozenEffectDurationMultiplier = 1;
                (effect as BattleEffectChill).canUpgradeToFreeze = true;
            }
            effect.param = this.effectParam;

            if (effect != null)
            {
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect, false));
            }
        }

        // Ticking re-enters this same method, so sound, FX, stun, effect and modifier repeat on
        // every tick along with the damage.
        if (dealsDamageOnTick)
        {
            if (!objectsInTrigger.Contains(target)) objectsInTrigger.Add(target);
            if (!internalTimerActive)
            {
                StartCoroutine(tickTargets());
            }
        }

        // The modifier goes on the zombie attribute selected by
        // attributeModifierData.attributeName.
        if (appliesModifier)
        {
            ZombieLogic zLogic = target.GetComponent<ZombieLogic>();
            if (zLogic != null)
            {
                applyModifier(zLogic.ZombieInstance.GetAttribute((int)this.attributeModifierData.attributeName));
            }
        }
    }

    protected virtual void spawnFX(GameObject target)
    {
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, target.transform.position+this.spawnOffset, Quaternion.Euler(this.spawnRotation));
    }

    /// <summary>
    /// Only tick-damage zones track targets, so only they drop the target and take back the
    /// modifier here; other zones leave an applied modifier in place.
    /// </summary>
    protected virtual void TargetLeaves(GameObject target)
    {
        if (dealsDamageOnTick)
        {
            if (appliesModifier)
            {
                ZombieLogic zLogic = target.GetComponent<ZombieLogic>();
                if (zLogic != null)
                {
                    removeModifier(zLogic.ZombieInstance.GetAttribute((int)this.attributeModifierData.attributeName));
                }
            }

            objectsInTrigger.Remove(target);
        }
    }

    System.Collections.IEnumerator tickTargets()
    {
        internalTimerActive = true;

        float tickMax;
        float tickTimer;

        if (ticksPerSecond != 0)
        {
            // e.g. ticksPerSecond 4 gives tickMax 0.25; the timer starts full, so the first re-hit
            // comes once just over 0.25 s has passed.
            tickMax = 1 / ticksPerSecond;
        }
        else
        {
            tickMax = 1e10f;
        }

        tickTimer = tickMax;
        // The loop ends and the flag is cleared once the list is empty, whether through
        // TargetLeaves, clearTargets or removeDeadTargets.
        while (objectsInTrigger.Count > 0)
        {
            if (tickTimer < 0)
            {
                tickTimer = tickMax;
                foreach (GameObject target in objectsInTrigger)
                {
                    TouchTarget(target);
                }

                // Dead or destroyed targets are pruned after each round so they are not hit again.
                removeDeadTargets();
            }
            tickTimer -= Time.deltaTime;
            yield return null;
        }

        internalTimerActive = false;
    }

    void applyModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.AddModifier(attributeModifier);
    }

    void removeModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.RemoveModifier(attributeModifier);
    }

    void removeDeadTargets()
    {
        objectsInTrigger.RemoveAll(target =>
                target == null ||
                (target.GetComponent<IHealth>() != null && target.GetComponent<IHealth>().IsDead)
            );
    }

    /// <summary>
    /// Only objects on damagableLayerWhenTouching count as leaving, which matches the layers that
    /// count as touching.
    /// </summary>
    protected new void OnTriggerExit(Collider other)
    {
        if (other.gameObject.HasLayer(this.damagableLayerWhenTouching.value))
        {
            TargetLeaves(other.gameObject);
        }
    }
}

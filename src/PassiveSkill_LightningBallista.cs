/*
 * Turns ballista shots into lightning bolts. While enabled, it raises the strategy slow-motion
 * degree, blocks strategy mode and subscribes to cannon, ball-hit and landing events. A cannon
 * shot starts a coroutine that keeps one pre-made lightning effect on the main ball, and a zombie
 * hit or a landing hides it again. A hit deals damage capped by level-based limits, plus a share
 * of the owner's ranged attack. From level 5 it also sets off an area blast that damages and
 * shocks nearby living zombies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_LightningBallista : PassiveSkill
{
    /// <summary>
    /// Reused for every direct hit; only its damage is rewritten before each use.
    /// </summary>
    private CalculatedDamageData damageData;

    [Header("Lvl 5+ AOE damage")]
    public bool doAoeDamage;
    public float explosionDamageMultiplier;
    public BattleEffect.BasicParam effectShock_param;

    public AudioClip audio_impact;
    public AudioClip audio_impact2;

    public GameObject fx_lightningProjectile_prefab;
    private GameObject fx_lightningProjectile_instance;

    public GameObject fx_lightningImpact;

    private Coroutine attachFxToBallCoroutine;

    public float overrideSlowMotion = 0.5f;
    public float damageMultiplierToAttack = 1;
    public float baseDamageMultiplierToHp = 0.4f;
    public float damageMultiplierIncrement = 0.05f;
    public int baseMaxDamage = 100;
    public int maxDamageIncrement = 50;
    public float explosionRadius = 3;

    /// <summary>
    /// Setting level 5 or higher turns on area damage; a lower level leaves the flag as it was.
    /// </summary>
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
                doAoeDamage = true;
            }
        }
    }

    /// <summary>
    /// Level 1 gives baseMaxDamage and each level adds maxDamageIncrement, e.g. level 3 with the
    /// defaults is 100 + 2 × 50 = 200.
    /// </summary>
    private int MaxDamage
    {
        get
        {
            return baseMaxDamage + (level - 1) * maxDamageIncrement;
        }
    }

    /// <summary>
    /// Fraction of the target's max HP dealt on a hit; with the defaults, level 3 gives 0.4 + 2 ×
    /// 0.05 = 0.5.
    /// </summary>
    private float DamageMultiplierToMaxHp
    {
        get
        {
            return baseDamageMultiplierToHp + (level - 1) * damageMultiplierIncrement;
        }
    }

	private void OnEnable()
    {
        // ballista property overriding
        CannonLogic.OnCannonActivated += CannonLogic_OnCannonActivated;
        // OnDisable sets these two back to 0.1 and false, so the two handlers must stay paired.
        SingleInstance<BattleController>.Instance.strategyModeSlowMotionDegree = overrideSlowMotion;
        SingleInstance<BattleController>.Instance.forbidStrategy = true;
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
	}

	private void OnDisable()
    {
        //ballista overriding
        CannonLogic.OnCannonActivated -= CannonLogic_OnCannonActivated;
        SingleInstance<BattleController>.Instance.forbidStrategy = false;
        SingleInstance<BattleController>.Instance.strategyModeSlowMotionDegree = 0.1f;
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
    }

    private void Awake()
    {
        // Created once and toggled with SetActive instead of being spawned for each shot.
        fx_lightningProjectile_instance = Instantiate(fx_lightningProjectile_prefab);
        fx_lightningProjectile_instance.SetActive(false);
    }

    IEnumerator attachFXToBall()
    {
        fx_lightningProjectile_instance.SetActive(true);
        // The loop ends when the ball is gone, the effect is destroyed, or a hit handler has
        // deactivated it, so hiding the effect is enough to stop the follow.
        while(SingleInstance<BattleController>.Instance.MainBall != null && fx_lightningProjectile_instance != null && fx_lightningProjectile_instance.activeSelf)
        {
            fx_lightningProjectile_instance.transform.position = SingleInstance<BattleController>.Instance.MainBall.transform.position;
            yield return null;
        }
        fx_lightningProjectile_instance.SetActive(false);
        // Clearing its own handle tells the other handlers there is nothing left to stop.
        attachFxToBallCoroutine = null;
    }

    private void CannonLogic_OnCannonActivated(CannonLogic cannon)
    {
        // Stopping the previous follower keeps two coroutines from moving the same effect.
        if (attachFxToBallCoroutine != null)
        {
            StopCoroutine(attachFxToBallCoroutine);
        }
        attachFxToBallCoroutine = StartCoroutine(attachFXToBall());
    }

    private void PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        fx_lightningProjectile_instance.SetActive(false);
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_lightningImpact, pinball.transform.position, Quaternion.identity);
        var zombieHealth = zombie.GetComponent<IHealth>();
        if (!zombieHealth.IsDead)
        {
            // Example with level 3 defaults: a zombie with 300 max HP gives min(200, 300 × 0.5 =
            // 150) = 150, plus ranged attack × damageMultiplierToAttack, each part truncated to an
            // integer.
            damageData.damage = (int)Mathf.Min(MaxDamage, zombieHealth.MaxHP * DamageMultiplierToMaxHp) + (int)(owner.GetAttribute(AttributeType.rangedAttack).CurrentValue * damageMultiplierToAttack);
            ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(damageData));
        }

        // Blast damage uses the plain attack attribute, not ranged attack, and is only applied
        // when doAoeDamage is set.
        float damage = (int)(owner.GetAttribute(AttributeType.attack).CurrentValue * explosionDamageMultiplier);
        var explosionDamageData = new CalculatedDamageData(damage, Relation.none, false, this.gameObject);
        if (doAoeDamage)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_impact, false);
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_impact2, false);
            for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
            {
                GameObject z = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
                // Compares squared horizontal distance with the squared radius, so height is
                // ignored; the default radius of 3 means a limit of 9.
                if (CustomMethods.GetSquaredHorizontalDistance(z.transform.position, pinball.transform.position) <= explosionRadius * explosionRadius)
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(z, null, (x, y) => x.OnApplyDamage(explosionDamageData));
                    var effectableObject = z.GetComponent<IEffectable>();
                    if (effectableObject != null)
                    {
                        // Each zombie in range gets its own shock effect from the pool.
                        var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock,effectShock_param,owner);
                        effectableObject.Add(effect);
                    }
                }
            }
        }
    }

    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        // Landing stops the follower at once rather than waiting for its next loop check.
        if (attachFxToBallCoroutine != null)
        {
            StopCoroutine(attachFxToBallCoroutine);
            attachFxToBallCoroutine = null;
        }
        fx_lightningProjectile_instance.SetActive(false);
    }
}

/*
 * Attaches a damaging sphere to the owner's ball for the skill's duration. SkillCoroutine creates
 * or reuses the sphere, recolours the ball and sets up DamagableOnTouch_Ext for burning tick
 * damage scaled by ATK and level. It then moves the sphere with the ball each frame until the
 * timer runs out. From level 3 it listens to the main ball's hit delegate, so direct hits raise
 * the tick damage, and at level 5 they also extend the timer. CastSkillOver undoes the colour,
 * sound, sphere and subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_InfernoSphere : UltimateSkill
{
    public EffectableObjectColorMod colorMod;
    private float calculatedDuration;
    private float calculatedBonusDirectHit;

    [Header("Level 1-5")]
    public GameObject infernoSpherePrefab;
    public LayerMask hitLayer;
    public float hitstunDuration;
    public float radius = 2.5f;
    public float tickInterval = 1f;
    public float basedamageScaling = 0.15f;
    public float damageScalingPerLevel = 0.050f;
    float calculatedDamagePerTick
    {
        get
        {
            // Example: level 3 with ATK 200 and the default scaling gives (0.15 + 0.05 * 2) * 200
            // = 50 per tick. The value is read once when the sphere is set up, so later ATK
            // changes do not reach it.
            return (basedamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(AttributeType.ATK).CurrentValue;
        }
    }
    public float additionalDurationPerLevel = 5;

    [Header("Burning")]
    public float burningDuration = 5f;

    [Header("Level 3-5")]
    public float baseBonusDirectHitDamage;
    public float bonusDirectHitDamagePerLevel;

    [Header("Level 5")]
    public float durationAddedPerDirectHit;

    [Header("Audio")]
    public AudioSource audioSource_Looping;
    public AudioClip audio_looping;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            calculatedDuration = Duration + additionalDurationPerLevel * (value - 1);
            if (value >= 3)
            {
                // Bonus per direct hit, as an ATK multiplier: it starts at the base value at level
                // 3 and grows for each level above that. Below level 3 it is zero.
                calculatedBonusDirectHit = baseBonusDirectHitDamage + bonusDirectHitDamagePerLevel * (value - 3);
            }
            else
                calculatedBonusDirectHit = 0;
        }
    }
    public override float Duration
    {
        get
        {
            // Example: with the default 5 per level, level 3 lasts the base Duration plus 10
            // seconds.
            return base.Duration + additionalDurationPerLevel * (Level - 1);
        }
    }

    private GameObject infernoSphereObject;

    private PinballGameLogic mainBall;
    DamagableOnTouch_Ext myDamagableOnTouch;
    protected override IEnumerator SkillCoroutine()
    {
        if (infernoSphereObject == null)
            infernoSphereObject = GameObject.Instantiate(infernoSpherePrefab, Vector3.zero, Quaternion.identity);

        mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
        if (mainBall != null)
        {
            mainBall.GetComponent<ChangeColorLogic>().PushColorChange(colorMod);
            infernoSphereObject.GetComponent<SphereCollider>().radius = radius;

            foreach (Transform trans in infernoSphereObject.transform)
            {
                trans.gameObject.SetActive(false);
            }
            // Picks one of three child visuals by level tier: child 0 below 3, child 1 for levels
            // 3 and 4, child 2 for 5 and above. All children are hidden first, so a reused sphere
            // shows only one.
            if (Level >= 0 && Level < 3)
            {
                infernoSphereObject.transform.GetChild(0).gameObject.SetActive(true);
            }
            if (Level >= 3 && Level < 5)
            {
                infernoSphereObject.transform.GetChild(1).gameObject.SetActive(true);
            }
            if (Level >= 5)
            {
                infernoSphereObject.transform.GetChild(2).gameObject.SetActive(true);
            }

            myDamagableOnTouch = infernoSphereObject.GetComponent<DamagableOnTouch_Ext>();
            myDamagableOnTouch.additionalEffect = BattleEffectName.burn;
            myDamagableOnTouch.damagableLayerWhenTouching = hitLayer;
            // The int cast drops fractions, so 49.9 becomes 49.
            myDamagableOnTouch.SetDamage((int)calculatedDamagePerTick);
            myDamagableOnTouch.damageMode = DamagableOnTouch.DamageMode.fix;
            myDamagableOnTouch.dealsDamageOnTick = true;
            // A tickInterval of 0.5 gives 2 ticks per second.
            myDamagableOnTouch.ticksPerSecond = 1 / tickInterval;
            myDamagableOnTouch.effectParam = new BattleEffect.BasicParam();
            myDamagableOnTouch.effectParam.duration = burningDuration;
            myDamagableOnTouch.effectParam.initDegree = 1;
            myDamagableOnTouch.SetOwner(owner);

            myDamagableOnTouch.appliesHitStun = true;
            myDamagableOnTouch.hitStunHasHPRequirement = false;
            myDamagableOnTouch.hitStunDuration = hitstunDuration;

            myDamagableOnTouch.spawnHitFX = true;

            // Subscription is gated on Level here and again in CastSkillOver, so Level must stay
            // the same during a cast for the handler to be removed.
            if (Level >= 3)
                SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject += OnBallHitObject;
        }
        else
        {
            Debug.LogError("Inferno Sphere Skill could not find the main ball");
        }

        AudioManager.PlayAudio(audioSource_Looping, audio_looping,true);

        timer = Duration;
        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }
            if (infernoSphereObject != null)
            {
                if (mainBall != null && mainBall.isActiveAndEnabled)
                    infernoSphereObject.transform.position = mainBall.transform.position;
                else
                    infernoSphereObject.transform.position = Vector3.down * 500;
            }
            timer -= Time.deltaTime;
            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        // Ending only while active means a second call does nothing.
        if (!isActive)
            return;

        AudioManager.Stop(audioSource_Looping);

        base.CastSkillOver();
        if (mainBall != null)
            mainBall.GetComponent<ChangeColorLogic>().RemoveColorChange(colorMod.name);

        if (infernoSphereObject != null)
        {
            Destroy(infernoSphereObject);
            infernoSphereObject = null;
        }
        if (Level >= 3 && mainBall != null)
            SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject -= OnBallHitObject;
    }

    void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        if (isDirectShoot)
        {
            if (Level >= 5)
            {
                // At level 5, each direct hit pushes the end back by durationAddedPerDirectHit
                // seconds.
                timer += durationAddedPerDirectHit;
            }
            if (Level >= 3 && myDamagableOnTouch != null)
            {
                // Each direct hit adds the bonus to the current damage, so the bonuses stack for
                // the rest of the cast: with a bonus of 0.1 and ATK 200, three hits raise 50 to
                // 110.
                myDamagableOnTouch.SetDamage((int)(myDamagableOnTouch.damage + calculatedBonusDirectHit * owner.GetAttribute(AttributeType.ATK).CurrentValue));
            }
        }
    }
}

/*
 * Turns this ball's hits into a dance effect, with extra damage and crit bonuses at higher levels.
 * Each hit on a target in hitLayer first deals bonus damage at level 3 and up if the target is
 * already dancing. On a direct shoot it then spawns an impact effect and makes every hitLayer
 * collider within calculatedRadius dance, and at level 5 it starts a timed crit bonus on the owner
 * that scales with how many colliders were caught. Otherwise only the struck target dances. A
 * particle trail on the ball is switched on when a flipper touches this ball and switched off
 * after every hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_MusicalConductor : BallModifier {

    [Header("Level 1-5")]
    public BattleEffectName additionalEffect;
    public float baseDOTdamage;
    public float dotDamagePerLevel;
    public float baseDanceDuration;
    public float danceDurationPerLevel;
    public float baseRadius;
    public float radiusPerLevel;
    public GameObject impactFXPrefab;
    public GameObject zombieAttachmentPrefab;
    public GameObject ballAttachmentPrefab;
    public AudioClip[] impactAudio;
    public AudioClip[] impactAudio2;

    [Header("Level 3-5")]
    public float baseDamageScalingToDancingZombie;
    public float damageScalingToDancingZombiePerLevel;

    [Header("Level 5")]
    public CharacterAttributeModifier critChanceModifierData;
    protected AttributeModifier attributeCritChanceModifierData;
    public CharacterAttributeModifier critDamageModifierData;
    protected AttributeModifier attributeCritDamageModifierData;

    public float critChanceBonusPerZombie;
    public float critDamageBonusPerZombie;
    public float bonusDuration;

    protected float calculatedDanceDuration;
    protected float calculatedRadius;
    protected int calculatedAdditionalZombieCount;
    /// <summary>
    /// The damage over time given to the dance effect scales with level and with the owner's
    /// current physical attack: with baseDOTdamage 2, dotDamagePerLevel 1 and Level 3 the factor is
    /// 2 + 1 * 2 = 4, times the attack value. It is read each time a target is made to dance, so
    /// attack changes take effect on the next dance.
    /// </summary>
    protected float calculatedDotDamage { get { return (baseDOTdamage + dotDamagePerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeType.AttackElementPhysical).CurrentValue; } }
    protected float calculatedDamageScaling {
        get {
            // Below level 3 no bonus damage applies; at level 3 the per-level term is zero, so
            // only the base scaling counts.
            if (Level >= 3) {
                return (baseDamageScalingToDancingZombie + damageScalingToDancingZombiePerLevel * (Level - 3)) * owner.GetAttribute(CharacterAttributeType.AttackElementPhysical).CurrentValue;
            }
            return 0;
        }
    }
    /// <summary>
    /// Builds a fresh modifier using the algorithm from the serialized data and a value
    /// proportional to the number of colliders caught, e.g. 0.02 per zombie with 5 caught gives
    /// 0.1.
    /// </summary>
    protected AttributeModifier getCritChance(int hitAmount) {
        AttributeModifier m = default(AttributeModifier);
        m.algorithmType = critChanceModifierData.algorithm;
        m.SetValue(critChanceBonusPerZombie * hitAmount);
        return m;
    }
    protected AttributeModifier getCritDamage(int hitAmount) {
        AttributeModifier m = default(AttributeModifier);
        m.algorithmType = critDamageModifierData.algorithm;
        m.SetValue(critDamageBonusPerZombie * hitAmount);
        return m;
    }

    protected Collider[] colliders;

    protected override void Awake() {
        base.Awake();
        // Reused buffer for the area query; OverlapSphereNonAlloc fills at most its length, so one
        // direct shoot makes at most 25 colliders dance and counts at most 25 for the level 5
        // bonus.
        colliders = new Collider[25];
    }

    protected override void OnEnable() {
        base.OnEnable();
        // The flipper event is static, so the handler is subscribed here and removed in OnDisable
        // to keep a disabled modifier from reacting to flipper touches.
        FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    protected override void OnDisable() {
        base.OnDisable();
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    public override int Level {
        set {
            base.Level = value;
            // Dance duration and radius are only recomputed in this setter, so they keep their
            // previous values (zero at first) until Level is assigned.
            calculatedDanceDuration = baseDanceDuration + danceDurationPerLevel * (value - 1);
            calculatedRadius = baseRadius + radiusPerLevel * (value - 1);
        }
        get { return base.Level; }
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        if (CustomMethods.HasLayer(target, hitLayer.value)) {
            // lv3
            if (Level >= 3 && target.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.dance)) {
                CalculatedDamageData damageData = new CalculatedDamageData();
                // The scaled damage is truncated to an int, so a fractional part is dropped.
                damageData.damage = (int)calculatedDamageScaling;
                damageData.source = owner.MyGameObject;

                // The damage goes through the IOnAppyDamage handlers on the target rather than
                // through the ball's normal damage path.
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => {
                    x.OnApplyDamage(damageData, true);
                });
            }

            if (pinballGameLogic.IsDirectShoot) {
                // The impact effect is placed at the target's x and z on the ground plane and
                // scaled by calculatedRadius, so its size tracks the dance radius.
                GameObject obj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(impactFXPrefab, new Vector3(target.transform.position.x, 0, target.transform.position.z), Quaternion.identity);
                obj.transform.localScale = Vector3.one * calculatedRadius;

                playAudio(impactAudio);
                playAudio(impactAudio2);

                makeZoneDance(target.transform.position);
            } else {
                makeTargetDance(target);
            }
        }
        // Runs for every hit, including ones outside hitLayer, so the trail stays off until the
        // next flipper touch.
        disableBallAttachment();
    }

    /// <summary>
    /// Runs as a coroutine on BattleController, so it is not stopped when this modifier is
    /// disabled. Each call adds its own pair of modifiers, so overlapping direct shoots stack their
    /// bonuses until each one's bonusDuration has elapsed frame by frame.
    /// </summary>
    protected IEnumerator applyBonusAttributes(int hitAmount) {
        AttributeModifier critCAm = getCritChance(hitAmount);
        AttributeModifier critDAm = getCritDamage(hitAmount);
        owner.GetAttribute(CharacterAttributeType.AttackCritChance).AddModifier(critCAm);
        owner.GetAttribute(CharacterAttributeType.AttackCritDamage).AddModifier(critDAm);
        float timer = bonusDuration;
        while (timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }
        owner.GetAttribute(CharacterAttributeType.AttackCritChance).RemoveModifier(critCAm);
        owner.GetAttribute(CharacterAttributeType.AttackCritDamage).RemoveModifier(critDAm);
    }

    public void makeZoneDance(Vector3 position) {
        // The count includes the struck target itself whenever its collider lies in hitLayer
        // within the radius.
        int foundCount = Physics.OverlapSphereNonAlloc(position, calculatedRadius, colliders, hitLayer);
        for (int i = 0; i < foundCount; ++i)
            makeTargetDance(colliders[i].gameObject);

        if (Level >= 5 && foundCount > 0)
            SingleInstance<BattleController>.Instance.StartCoroutine(applyBonusAttributes(foundCount));
    }

    public void makeTargetDance(GameObject target) {
        // Nothing happens when no additional effect is configured, when the target has no
        // IEffectable handler, or when the pool returns no effect.
        if (additionalEffect != BattleEffectName.none)
            if (ExecuteEvents.CanHandleEvent<IEffectable>(target)) {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);

                if (effect != null) {
                    effect.param.initDegree = 1;
                    effect.param.duration = calculatedDanceDuration;
                    // The visual marker is parented one unit above the target and set to
                    // auto-destroy after the dance duration, so it follows the target and
                    // disappears together with the effect.
                    GameObject attachmentObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(zombieAttachmentPrefab, target.transform.position + Vector3.up, Quaternion.identity);
                    attachmentObj.transform.SetParent(target.transform);
                    attachmentObj.transform.localPosition = Vector3.up;
                    attachmentObj.transform.localScale = Vector3.one;
                    attachmentObj.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(calculatedDanceDuration);

                    (effect as BattleEffectDance).canDealDOTDamage = true;
                    (effect as BattleEffectDance).baseDamage = calculatedDotDamage;

                    // Added through the target's IEffectable handlers with the effect's duration
                    // and damage already set.
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => {
                        x.Add(effect, false);
                    });
                }
            }
    }

    public void createBallAttachment() {
        // The attachment is instantiated only once and its emission module is cached; later calls
        // only reparent it to the ball and reset its local position and scale.
        if (ballAttachmentInstance == null) {
            ballAttachmentInstance = Instantiate(ballAttachmentPrefab);
            em = ballAttachmentInstance.GetComponent<ParticleSystem>().emission;
        }
        ballAttachmentInstance.transform.SetParent(pinballGameLogic.transform);
        ballAttachmentInstance.transform.localPosition = Vector3.zero;
        ballAttachmentInstance.transform.localScale = Vector3.one;
    }
    public void enableBallAttachment() {
        if (ballAttachmentInstance == null) {
            createBallAttachment();
        }
        // Emission is toggled through rates rather than activating the object, so the instance is
        // kept and reused.
        em.rateOverTime = 2;
        em.rateOverDistance = 0.5f;
    }
    public void disableBallAttachment() {
        if (ballAttachmentInstance == null) {
            createBallAttachment();
        }
        em.rateOverTime = 0;
        em.rateOverDistance = 0;
    }
    GameObject ballAttachmentInstance;
    ParticleSystem.EmissionModule em;
    void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        // The flipper event fires for every ball, so only touches of this modifier's own ball turn
        // the trail on.
        if (ball != null && ball.gameObject == pinballGameLogic.gameObject) {
            enableBallAttachment();
        }
    }

    protected class dancingZombieObject {
        public Vector3 position;
        private Collider[] colliders = new Collider[20];

        public dancingZombieObject(Vector3 zonePosition) {
            // The zone centre is flattened to y = 0 so distances are taken on the ground plane.
            position = new Vector3(zonePosition.x, 0, zonePosition.z);
        }

        public IEnumerator attract(float duration, float radius, LayerMask damagableLayer, float forceStrength) {
            float timer = duration;
            float timerTick = duration;
            while (timer > 0) {
                // Checks run about once per second of elapsed time: with duration 3 the first
                // check is on the first frame after the timer drops below 3, the next below 2, the
                // next below 1.
                if (timer < timerTick) {
                    int foundCount = Physics.OverlapSphereNonAlloc(position, radius, colliders, damagableLayer);
                    for (int i = 0; i < foundCount; ++i) {
                        var comp = colliders[i];
                        // ZombieTroy and TombLogic colliders are skipped even when they are
                        // dancing.
                        if (comp.GetComponent<ZombieTroy>() != null || comp.GetComponent<TombLogic>() != null) {
                            continue;
                        }
                        if (comp.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.dance)) {
                            // The direction points from the zone centre to the collider, so the
                            // impulse pushes dancing targets away from the centre; targets without
                            // a Rigidbody are left in place.
                            Vector3 direction = comp.transform.position - position;
                            direction.Normalize();
                            Rigidbody body = comp.GetComponent<Rigidbody>();
                            if (body != null)
                                body.AddForce(direction * forceStrength, ForceMode.Impulse);
                        }
                    }
                    timerTick -= 1;
                }
                timer -= Time.deltaTime;
                yield return null;
            }
        }
    }
}

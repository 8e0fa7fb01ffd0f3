/*
 * Links two struck zombies with a magnetic pull and then blows them up. Qualifying hits from
 * HitTarget feed addTarget, which fills a positive slot and then a negative slot, puts a hat
 * indicator over each, draws a chain between them, and starts magneticCoroutine once both slots
 * are set. The coroutine accelerates the pair toward each other. If they touch, one blast goes off
 * at the midpoint, scaled by how far apart they started; if explosionTimer runs out first, each
 * explodes on its own. Every blast goes through spawnExplosion, and clearTargets resets the shared
 * slot fields on enable, on disable and after a midpoint blast.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BallModifier_ChainReaction : BallModifier {
    #region callback

    [Header ("Level 1-5")]
    public float baseExplosionDamage;
    public float explosionDamagePerLevel;
    public GameObject TargetIndicatorPrefab;
    public GameObject chainPrefab;

    public float explosionTimer = 5.0f;

    public Vector3 multiplierRange;
    public Vector3 damageRange;

    [Header ("Level 3-5")]
    public float implosionBaseValue = 2.5f;
    public float implosionValuePerLevel = 2.0f;

    /// <summary>
    /// Grows linearly from Level 1; e.g. baseExplosionDamage 1 and explosionDamagePerLevel 0.5 give
    /// 1 at Level 1 and 2 at Level 3. spawnExplosion uses it as the element multiplier before
    /// distance scaling.
    /// </summary>
    public float CalculatedElementScaling => baseExplosionDamage + ((Level - 1) * explosionDamagePerLevel);
    /// <summary>
    /// Zero below Level 3, the same level that gates the implosions in magneticCoroutine; with the
    /// defaults, Level 3 gives 2.5 and Level 5 gives 2.5 + 2 × 2 = 6.5.
    /// </summary>
    public float CalculatedImplosionRange => Level < 3 ? 0 : implosionBaseValue + ((Level - 3) * implosionValuePerLevel);

    [Header ("Level 5")]
    public bool needsDirectHitAtLevel5 = false;

    #region Magnetic Variables

    [Header ("Magnetic Variables")]
    public GameObject TargetPositiveTrigger;
    public GameObject TargetNegativeTrigger;
    private GameObject TargetPositive;
    private GameObject TargetNegative;
    private GameObject PositiveIndicatorInstance;
    private GameObject NegativeIndicatorInstance;
    private GameObject chainInstance;
    private IHealth HealthPositive;
    private IHealth HealthNegative;
    private Rigidbody RigidbodyPositive;
    private Rigidbody RigidbodyNegative;
    /// <summary>
    /// Pull acceleration starts at 10 and is multiplied by factor each frame while it is at most
    /// pullStrength, so it can pass pullStrength by one step; a factor of 1 or less never lets it
    /// grow.
    /// </summary>
    public float pullStrength;
    public float factor;
    private float startDistance;
    public LayerMask detonateLayer;

    #endregion

    #region Explosion

    [Header ("Explosion")]
    public GameObject explosionPrefab;
    public Vector3 explosionOffset;

    public LayerMask effectableLayer;

    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;

    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;

    public DamageCalculator.Param damageParam;
    #endregion
    #region OnEnable/OnDisable

    protected override void OnEnable () {
        base.OnEnable ();
        // Subscribed here and removed in OnDisable so a disabled modifier gets no disappear
        // callbacks; clearTargets drops any slots left from a previous activation.
        DamagableLogic.OnDamagableObjectDisappear += DamagableLogic_OnDamagableObjectDisappear;
        clearTargets ();
    }

    protected override void OnDisable () {
        base.OnDisable ();
        // Clearing nulls both rigidbodies, which makes any running magneticCoroutine leave its
        // loop at its next check.
        clearTargets ();
        DamagableLogic.OnDamagableObjectDisappear -= DamagableLogic_OnDamagableObjectDisappear;
    }

    #endregion

    public override void HitTarget (GameObject target) {
        base.HitTarget (target);
        if (CustomMethods.HasLayer (target, hitLayer)) {
            // Linking needs a direct shot, except that from Level 5 any hit qualifies unless
            // needsDirectHitAtLevel5 is set.
            if (pinballGameLogic.IsDirectShoot || (Level >= 5 && !needsDirectHitAtLevel5)) {
                ZombieLogic zLogic = null;
                // A ZombieLogic on this object is used first; otherwise the struck collider's
                // parents are searched, so hits on child colliders still resolve to the zombie
                // root.
                zLogic = GetComponent<ZombieLogic>();
                if (zLogic == null) {
                    zLogic = target.GetComponentInParent<ZombieLogic>();
                }

                if (zLogic != null) {
                    addTarget (zLogic.gameObject);
                }
            }
        }
    }
    #endregion

    #region Magnetic 

    IEnumerator magneticCoroutine () {
        // Counts down explosionTimer seconds; when it reaches zero, both targets explode
        // separately.
        float timer = explosionTimer;
        Vector3 TargetPositiveStartPosition = TargetPositive.transform.position;
        Vector3 TargetNegativeStartPosition = TargetNegative.transform.position;
        // Distance each target must travel from its start before its next implosion; every
        // implosion raises its own threshold by 2, so there is at most one per 2 units travelled.
        float distancePositive = 2f;
        float distanceNegative = 2f;
        // Contact distance is half the sum of the two Y scales plus 0.5; e.g. scales 1 and 2 give
        // 2.0.
        float expectedDistance = ((TargetPositive.transform.localScale.y + TargetNegative.transform.localScale.y) / 2f) + 0.5f;
        // Separation when the pull starts; it becomes the distance argument of the midpoint blast,
        // so pairs pulled from farther apart get a larger multiplier and radius.
        float startDistance = (TargetPositive.transform.position - TargetNegative.transform.position).magnitude;
        float tempPullStrengh = 10f;

        // Runs once per frame; it ends as soon as explodeTarget, clearTargets or the disappear
        // handler nulls either rigidbody.
        while ((RigidbodyPositive != null) && (RigidbodyNegative != null) && (timer > 0)) {
            TargetPositiveTrigger.transform.position = TargetPositive.transform.position;
            TargetNegativeTrigger.transform.position = TargetNegative.transform.position;

            // Points from negative to positive; the positive target is pushed along its negation
            // and the negative one along it, so both accelerate toward each other regardless of
            // mass because of ForceMode.Acceleration.
            var pullDirection = RigidbodyPositive.transform.position - RigidbodyNegative.transform.position;
            pullDirection.Normalize ();
            if (tempPullStrengh <= pullStrength) {
                tempPullStrengh *= factor;
            }

            RigidbodyPositive.AddForce (-pullDirection * tempPullStrengh, ForceMode.Acceleration);
            RigidbodyNegative.AddForce (pullDirection * tempPullStrengh, ForceMode.Acceleration);
            timer -= Time.deltaTime;
            // From Level 3, travel along the pull leaves implosions behind each target, using
            // CalculatedImplosionRange as the distance.
            if (Level >= 3) {
                Vector3 delta = TargetPositiveStartPosition - TargetPositive.transform.position;
                if (delta.magnitude > distancePositive) {
                    spawnExplosion (TargetPositive.transform.position, CalculatedImplosionRange, true);
                    distancePositive += 2.0f;
                }

                Vector3 deltaNegative = TargetNegativeStartPosition - TargetNegative.transform.position;
                if (deltaNegative.magnitude > distanceNegative) {
                    spawnExplosion (TargetNegative.transform.position, CalculatedImplosionRange, true);
                    distanceNegative += 2.0f;
                }
            }

            // On contact, the midpoint blast replaces the two single ones. The timer is reset
            // after clearTargets so the timeout branch below does not run on the now-null targets
            // this frame.
            if ((TargetPositive.transform.position - TargetNegative.transform.position).magnitude < expectedDistance) {
                spawnExplosion ((TargetPositive.transform.position + TargetNegative.transform.position) / 2.0f, startDistance);
                clearTargets ();
                timer = explosionTimer;
            }

            // On timeout, each target explodes at its own position with the default distance and
            // its slot is freed, which also ends the loop.
            if (timer <= 0.0f) {
                explodeTarget (TargetPositive);
                explodeTarget (TargetNegative);
            }

            yield return null;
        }
    }
    private void spawnExplosion (GameObject target) {
        spawnExplosion (target.transform.position);
    }

    /// <summary>
    /// A startDistance of -1 means no distance was given; it lands in the lowest band of
    /// distanceToMultiplier as long as damageRange.x is at least -1.
    /// </summary>
    private void spawnExplosion (Vector3 position, float startDistance = -1, bool implosion = false) {
        // Blasts come from the battle object pool and detonate at once; every setting is copied
        // onto the bomb before Explode.
        GameObject expGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (explosionPrefab, position + explosionOffset, Quaternion.identity);
        GenericBomb bomb = expGO.GetComponent<GenericBomb>();

        bomb.effectableLayer = effectableLayer;
        bomb.explosionData = explosionData;
        bomb.explosionPhysicData = explosionPhysicData;
        // An implosion leaves hit targets enabled and negates the physics force, so objects are
        // pulled in instead of pushed away.
        if (implosion) {
            bomb.explosionData.disableTarget = false;
            bomb.explosionPhysicData.explosionForce = -bomb.explosionPhysicData.explosionForce;
        }
        bomb.elementalEffect = elementalEffect;
        bomb.elementalEffectParam = elementalEffectParam;
        bomb.SetOwner(owner);

        bomb.damageParam = damageParam;
        // Element multiplier and radius are scaled by the same distance multiplier; the multiplier
        // is reassigned from CalculatedElementScaling first, so copying damageParam back below
        // does not compound it across blasts.
        bomb.damageParam.elementMultiplier = CalculatedElementScaling;
        bomb.damageParam.elementMultiplier *= distanceToMultiplier (startDistance);
        bomb.explosionData.radius *= distanceToMultiplier (startDistance);

        this.damageParam = bomb.damageParam;
        bomb.Explode (0f);
    }

    /// <summary>
    /// Frees whichever slot holds target, hiding its trigger, its indicator and the chain; the
    /// other slot stays as it is, so a new hit can fill the freed slot and restart the pull.
    /// </summary>
    private void explodeTarget (GameObject target) {
        spawnExplosion (target);
        if (chainInstance != null) {
            chainInstance.SetActive (false);
        }

        if (target == TargetPositive) {
            TargetPositive = null;
            TargetPositiveTrigger.SetActive (false);
            RigidbodyPositive = null;
            HealthPositive = null;
            setIndicator (true, false);
        }

        if (target == TargetNegative) {
            TargetNegative = null;
            TargetNegativeTrigger.SetActive (false);
            RigidbodyNegative = null;
            HealthNegative = null;
            setIndicator (false, false);
        }
    }

    private void addTarget (GameObject target) {
        // With both slots taken, further hits are ignored until the pair resolves.
        if (TargetPositive != null && TargetNegative != null)
            return;

        // Hitting an already linked zombie again detonates it at once and drops both links.
        if (TargetPositive == target || TargetNegative == target) {
            spawnExplosion (target);
            clearTargets ();
            return;
        }

        if (TargetPositive == null) {

            TargetPositive = target;
            HealthPositive = target.GetComponent<IHealth> ();
            RigidbodyPositive = target.GetComponent<Rigidbody> ();
            TargetPositiveTrigger.SetActive (true);
            TargetPositiveTrigger.transform.position = target.transform.position;
            TargetPositiveTrigger.transform.localScale = target.transform.lossyScale * 1.1f;
            createIndicator (true, target);
        }
        else if (TargetNegative == null) {
            TargetNegative = target;
            HealthNegative = target.GetComponent<IHealth> ();
            RigidbodyNegative = target.GetComponent<Rigidbody> ();
            TargetNegativeTrigger.SetActive (true);
            TargetNegativeTrigger.transform.position = target.transform.position;
            TargetNegativeTrigger.transform.localScale = target.transform.lossyScale * 1.1f;
            createIndicator (false, target);
        }

        // The coroutine starts only when the second slot fills, because a full pair returns early
        // above.
        if (TargetPositive != null && TargetNegative != null)
            StartCoroutine (magneticCoroutine ());

    }

    /// <summary>
    /// Each polarity keeps one indicator instance that is moved to each new target, placed 2 × the
    /// target's X scale above it. SetHat gives it its polarity, and once both indicators are active
    /// the chain is drawn between them.
    /// </summary>
    private void createIndicator (bool positive, GameObject zombie) {
        if (positive) {
            if (PositiveIndicatorInstance == null) {
                PositiveIndicatorInstance = Instantiate (TargetIndicatorPrefab, zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2, Quaternion.identity, zombie.transform);
            }
            else {
                // worldPositionStays false drops the old placement; the next line then sets the
                // world position explicitly.
                PositiveIndicatorInstance.transform.SetParent (zombie.transform, false);
                PositiveIndicatorInstance.transform.position = zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2f;
                PositiveIndicatorInstance.SetActive (true);
            }
            PositiveIndicatorInstance.GetComponent<ChainReactionHat> ().SetHat (true);

            if (NegativeIndicatorInstance != null && NegativeIndicatorInstance.activeInHierarchy) {
                CreateChain ();
            }
        }
        if (!positive) {
            if (NegativeIndicatorInstance == null) {
                NegativeIndicatorInstance = Instantiate (TargetIndicatorPrefab, zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2, Quaternion.identity, zombie.transform);
            }
            else {
                NegativeIndicatorInstance.transform.SetParent (zombie.transform, false);
                NegativeIndicatorInstance.transform.position = zombie.transform.position + zombie.transform.lossyScale.x * Vector3.up * 2f;
                NegativeIndicatorInstance.SetActive (true);
            }
            NegativeIndicatorInstance.GetComponent<ChainReactionHat> ().SetHat (false);

            if (PositiveIndicatorInstance != null && PositiveIndicatorInstance.activeInHierarchy) {
                CreateChain ();
            }
        }
    }

    /// <summary>
    /// A linked zombie that disappears is exploded where it is; only its own slot is freed.
    /// </summary>
    private void DamagableLogic_OnDamagableObjectDisappear (DamagableLogic sender) {
        if (sender.gameObject == TargetPositive) {
            explodeTarget (TargetPositive);
        }
        if (sender.gameObject == TargetNegative) {
            explodeTarget (TargetNegative);
        }
    }

    private void setIndicator (bool positive, bool value) {
        if (positive && PositiveIndicatorInstance != null)
            PositiveIndicatorInstance.SetActive (value);
        if (!positive && NegativeIndicatorInstance != null)
            NegativeIndicatorInstance.SetActive (value);
    }

    private void clearTargets () {
        TargetPositiveTrigger.SetActive (false);
        TargetNegativeTrigger.SetActive (false);
        TargetPositive = null;
        TargetNegative = null;
        HealthPositive = null;
        HealthNegative = null;
        RigidbodyPositive = null;
        RigidbodyNegative = null;
        setIndicator (true, false);
        setIndicator (false, false);
        if (chainInstance != null) {
            chainInstance.SetActive (false);
        }
    }

    /// <summary>
    /// Maps distance to a multiplier piecewise linearly: up to damageRange.x it gives
    /// multiplierRange.x, then interpolates to .y at damageRange.y and to .z at damageRange.z, and
    /// stays at .z beyond that. E.g. damageRange (2, 6, 10) and multiplierRange (1, 1.5, 2) turn 4
    /// into 1.25 and 8 into 1.75. Equal band bounds leave a middle band empty, so its division by
    /// zero is never reached.
    /// </summary>
    float distanceToMultiplier (float distance) {
        if (distance <= damageRange.x) {
            return multiplierRange.x;
        }
        else if (distance > damageRange.x && distance <= damageRange.y) {
            float range = (damageRange.y - damageRange.x);
            return Mathf.Lerp (multiplierRange.x, multiplierRange.y, ((distance - damageRange.x) / range));
        }
        else if (distance > damageRange.y && distance <= damageRange.z) {
            float range = (damageRange.z - damageRange.y);
            return Mathf.Lerp (multiplierRange.y, multiplierRange.z, ((distance - damageRange.y) / range));
        }
        else {
            return multiplierRange.z;
        }
    }

    /// <summary>
    /// A single chain instance is created on first use and reused afterwards; it is given both
    /// indicators, so it is only called once both exist.
    /// </summary>
    private void CreateChain () {
        if (chainInstance == null) {
            chainInstance = Instantiate (chainPrefab);
        }
        chainInstance.SetActive (true);
        ChainReactionChain cr_chain = chainInstance.GetComponent<ChainReactionChain>();
        cr_chain.Initialize (PositiveIndicatorInstance, NegativeIndicatorInstance);
    }

    #endregion


}

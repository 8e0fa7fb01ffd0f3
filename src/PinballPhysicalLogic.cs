/*
 * Drives a pinball's rigidbody every physics step. On the ground it pushes the ball along +z and
 * optionally homes it toward a target; in the air it adds extra vertical pull when rainy. It also
 * caps speed, records a short history of past positions, and can run periodic vertical bounces
 * that end in a ground shockwave. Collision callbacks feed landing, quest and accuracy counters,
 * hit sounds and static events. Size and density come from modifiable attributes that
 * ApplyBallPhysicalAttributes pushes into scale and mass, either at once or over half a second.
 * Most behaviour reads flags from the shared BattleController singleton, which FixedUpdate also
 * feeds with the ball's latest ground state, position and velocity.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class PinballPhysicalLogic : MonoBehaviour, IPinballOnRetrieved, IElemental, ISetClone
{
    public delegate void OnPinballHitZombieFromBallistaShoot(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic);
    public delegate void OnPinballLandOnGround(PinballPhysicalLogic pinball);
    public const float NORMAL_ADDITIONAL_GRAVITY = 0f;
    public const float RAINY_ADDITIONAL_GRAVITY = 2.2f;
    public const float BASE_RADIUS = 1f;
    public const float BASE_DENSITY = 1f;
    public const float BASE_MAXSPEED = 65f;
    public float radiusMutiplier = 1f;
    public float densityMutiplier = 1f;
    public float maxSpeedMutiplier = 1f;
    public float zAxisFocreMultiplier = 1f;
    /// <summary>
    /// Cap on |x| and |z| velocity while airborne after the first hit; FixedUpdate also clears any
    /// upward velocity in that state.
    /// </summary>
    public float max_XZspeed_afterHitInAir = 3f;
    /// <summary>
    /// Left at its default value, RigidbodyConstraints.None, so OnShoot frees every axis for the
    /// flight.
    /// </summary>
    protected RigidbodyConstraints rigidbody_constraint_air;
    protected RigidbodyConstraints rigidbody_constraint_ground = RigidbodyConstraints.FreezePositionY;
    protected CustomAttribute maxSpeedAttribute;
    protected CustomAttribute radiusAttribute;
    protected CustomAttribute densityAttribute;
    protected Rigidbody m_rigidBody;
    protected SphereCollider m_collider;
    /// <summary>
    /// Set by the first non-flipper, non-default-layer collision, or by landing; it switches on the
    /// airborne clamps in FixedUpdate, and OnRetrieved and OnDisable clear it.
    /// </summary>
    protected bool hitObjectAfterShooting;

    [HideInInspector]
    public bool quest_ballHitObject;

    [HideInInspector]
    public bool quest_ballHasTouchedFlipper;

    [HideInInspector]
    public bool quest_ballWasLaunched;

    [Header("Trail")]
    public bool enableTrailOnGround;
    protected TrailRenderer trail;
    [Header("Weather")]
    public GameObject ballHitRainyGroundFX;

    [Header("Ball Position Indicator")]
    public GameObject fx_beamLight_prefab;
    PinballBeamLight fx_beamLight_instance;
    protected Vector3 tempVelocity;
    protected Vector3 gravityForce;
    protected Vector3 lastVelocity;
    //I want to know past frame position
    protected Vector3[] positionPastFrame;
    /// <summary>
    /// Only read in Awake to size the history array, so changing it later has no effect on the
    /// buffer.
    /// </summary>
    protected int positionPastFrameLength = 15;
    private bool ignoreStaticTransformInfo;

    [Header("SFX")]
    protected AudioSource m_Audio;
    public LayerMask playHitSFXLayer;
    public LayerMask playSpecificSFXlayer;
    public AudioClip[] audio_generic_hitObject;
    public AudioClip[] audio_specific_hitObject;
    public AudioClip[] sfx_zombieHitByLaunchedBall;
    public int[] melody;

    /// <summary>
    /// Cursor into melody; it advances on each specific-layer hit and wraps to 0 once it reaches
    /// melody.Length.
    /// </summary>
    protected int curretnNoteID;
    protected int currentNote;

    [Header("Fever")]
    public float feverModeAcceleration = 60;
    public float feverModeAccelerationThreshold = 10;

    /// <summary>
    /// Starts far in the past so the very first hit always passes the interval check in
    /// PlayHitSound.
    /// </summary>
    protected float lastPlayHitSFXTime = -99;
    public float minPlayHitSFXInterval = 0.35f;

    [Header("Homing Effect")]
    public int homing_force = 10;
    GameObject homing_target;

    float homing_timer;
    GameObject homing_fx_instance;

    protected int bounceIndex;
    /// <summary>
    /// Bounce count at which the strong bounce fires; the call after it wraps bounceIndex to 0 and
    /// triggers the shockwave.
    /// </summary>
    protected int maxBounceIndex = 7;
    protected float additionalGravityMultiplier = 1;
    protected Vector3 yAxisGravity = Vector3.up;
    protected Collider[] bounceHeap;
    protected CalculatedDamageData bounceDamageData;

    protected GameObject fx_maxBounce_prefab;
    protected float lastBounceTime;
    protected bool maxBounce;

    public Action<PinballPhysicalLogic> onLandOnGround;
    public Action<PinballPhysicalLogic> onPhysicAttributeApplied;

    /// <summary>
    /// While true, the grounded +z push is skipped, so the ball is not forced forward off the
    /// flippers.
    /// </summary>
    public bool IsAtCenterOfBothFlippers { get; set; }
    public static event OnPinballHitZombieFromBallistaShoot onPinballHitZombieFromBallistaShoot;

    public static event OnPinballLandOnGround OnLandOnground;

    public Rigidbody MyRigidBody
    {
        get { return m_rigidBody; }
    }
    public bool IsOnGround
    {
        get
        {
            // AdjustVerticalPositionOnGround rests the ball at half its scale, so the 0.51 factor
            // gives a small margin: at scale 2 (no scaled parent) the ball sits at y=1 and counts
            // as grounded below y=1.02.
            return transform.position.y < transform.lossyScale.y * 0.51f;
        }
    }
    public bool HasHitObjectAfterShooting
    {
        get { return hitObjectAfterShooting; }
    }
    public float currentMaxSpeed
    {
        get
        {
            // Example: base 65 with no modifiers and a battle multiplier of 1 gives a cap of 65; a
            // multiplier of 0.5 gives 32.5.
            return maxSpeedAttribute.CurrentValue * SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler;
        }
    }
    public Vector3[] PositionPastFrame
    {
        get
        {
            return positionPastFrame;
        }
    }

    public Vector3 LastestPastFrame
    {
        get
        {
            // The array is created with 15 slots in Awake, so the empty case only guards against a
            // zero-length configuration. Index Length-1 holds the oldest entry, about
            // positionPastFrameLength physics steps back.
            if (positionPastFrame.Length == 0)
                return transform.position;
            return positionPastFrame[positionPastFrame.Length - 1];
        }
    }

    public Vector3 LastVelocity
    {
        get
        {
            return lastVelocity;
        }
    }


    public CustomAttribute MaxSpeedAttribute
    {
        get
        {
            return maxSpeedAttribute;
        }
    }
    public CustomAttribute RadiusAttribute
    {
        get
        {
            return radiusAttribute;
        }
    }
    public CustomAttribute DensityAttribute
    {
        get
        {
            return densityAttribute;
        }
    }

    public bool IsBallNearFlipper
    {
        get
        {
            // True when the ball's z is less than 5 units below the stage origin's z; balls
            // farther ahead along +z give a larger difference.
            return SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - this.transform.position.z < 5f;
        }
    }

    public Vector3 YAxisGravity
    {
        get
        {
            // The result is applied as a velocity change every airborne physics step. With the
            // default gravity of -9.81, rain adds about -21.6 per step. Otherwise the multiplier
            // is 0, so the airborne fall comes only from the rigidbody's own gravity, which
            // OnShoot turns on.
            if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy
                    && !SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall)
            {
                additionalGravityMultiplier = RAINY_ADDITIONAL_GRAVITY;
            }
            else
            {
                additionalGravityMultiplier = NORMAL_ADDITIONAL_GRAVITY;
            }
            yAxisGravity = Physics.gravity * 1f * additionalGravityMultiplier;
            return yAxisGravity;
        }
    }

    public Vector3 ZAxisGravity
    {
        get
        {
            gravityForce = Vector3.forward;
            // With a battle multiplier of 1, this is a +30 z velocity change per call. The speed
            // cap later in FixedUpdate bounds the result.
            gravityForce.z *= 30f * SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier;
            return gravityForce;
        }
    }

    private void OnEnable()
    {
        ApplyBallPhysicalAttributes(true);
    }

    private void OnDisable()
    {
        // Clears per-flight state so a pooled ball starts fresh when it is enabled again.
        IsAtCenterOfBothFlippers = false;
        hitObjectAfterShooting = false;
        gravityForce = Vector3.forward;
        bounceIndex = 0;
        maxBounce = false;
        homing_target = null;
        LeaveGround();
        UnpausePhysic();
    }

    private void OnDestroy()
    {
        if (fx_beamLight_instance != null && fx_beamLight_instance.gameObject != null)
            Destroy(fx_beamLight_instance.gameObject);
    }

    private void Awake()
    {
        m_rigidBody = GetComponent<Rigidbody>();
        m_collider = GetComponent<SphereCollider>();
        m_Audio = GetComponent<AudioSource>();
        positionPastFrame = new Vector3[positionPastFrameLength];

        trail = GetComponentInChildren<TrailRenderer>();

        // The attributes are built before the scene check, so their getters and GetMass still work
        // on balls disabled outside BattleScene.
        maxSpeedAttribute = new CustomAttribute(BASE_MAXSPEED * maxSpeedMutiplier);
        radiusAttribute = new CustomAttribute(BASE_RADIUS * radiusMutiplier);
        densityAttribute = new CustomAttribute(BASE_DENSITY * densityMutiplier);

        if (GlobalGameController.currentScene != "BattleScene")
        {
            enabled = false;
            return;
        }

        if (fx_beamLight_instance == null && fx_beamLight_prefab != null)
        {
            GameObject go = Instantiate(fx_beamLight_prefab);
            fx_beamLight_instance = go.GetComponent<PinballBeamLight>();
            fx_beamLight_instance.SetBall(this);
        }

        // Zombie-tagged balls skip publishing their transform to BattleController, so they do not
        // overwrite the real ball's state.
        if (gameObject.CompareTag(GlobalSettings.tag_zombie))
        {
            ignoreStaticTransformInfo = true;
        }
    }

    void FixedUpdate()
    {
        BattleController instance = SingleInstance<BattleController>.Instance;
        // State is published before any early return, so BattleController sees the ball even while
        // it is frozen or kinematic.
        if (instance != null && !isClone && !ignoreStaticTransformInfo)
        {
            instance.LastPinballOnGround = IsOnGround;
            instance.LastPinballPosition = transform.position;
            instance.LastPinballVelocity = m_rigidBody.velocity;
        }

        // Outside the inStage state the ball is held still every step rather than just paused.
        if (instance != null && instance.CurrentBattleState != BattleController.State.inStage)
        {
            m_rigidBody.velocity = Vector3.zero;
            return;
        }
        if (m_rigidBody.isKinematic)
        {
            return;
        }
        if (IsOnGround && SingleInstance<BattleController>.Instance.InCinematic)
        {
            m_rigidBody.velocity = Vector3.zero;
            return;
        }
        // Captured before this step's forces, so LastVelocity reflects the velocity the physics
        // solver produced.
        lastVelocity = m_rigidBody.velocity;

        if (IsOnGround || SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
        {
            if (!IsAtCenterOfBothFlippers)
            {
                m_rigidBody.AddForce(ZAxisGravity * zAxisFocreMultiplier, ForceMode.VelocityChange);
            }

            if (homing_target != null)
            {
                // Time.deltaTime inside FixedUpdate equals the fixed step, so the timer drains in
                // game time. The target being deactivated ends homing early.
                if (homing_timer > 0f && homing_target.activeSelf)
                {
                    homing_timer -= Time.deltaTime;

                    Vector3 seek = homing_target.transform.position - transform.position;
                    // Flattened to XZ so homing never lifts the ball off the table.
                    seek.y = 0f;
                    seek.Normalize();
                    m_rigidBody.AddForce(seek * homing_force, ForceMode.Force);
                }
                else
                    SetHomingTarget(null, 0f);
            }
        }
        else
        {
            m_rigidBody.AddForce(YAxisGravity, ForceMode.VelocityChange);
            // An airborne ball that has almost stopped (speed below 1) gets the forward push too,
            // so it keeps moving instead of hanging in place.
            if (m_rigidBody.velocity.sqrMagnitude < 1)
            {
                m_rigidBody.AddForce(ZAxisGravity, ForceMode.VelocityChange);
            }
        }
        // After the first hit, an airborne ball can only fall or stay level and drifts slowly.
        // Example: velocity (8, 4, -5) becomes (3, 0, -3).
        if (!IsOnGround && hitObjectAfterShooting && !SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
        {
            tempVelocity.Set(m_rigidBody.velocity.x, m_rigidBody.velocity.y, m_rigidBody.velocity.z);
            if (tempVelocity.y > 0)
                tempVelocity.y = 0;
            if (Mathf.Abs(tempVelocity.x) > max_XZspeed_afterHitInAir)
                tempVelocity.x = Mathf.Sign(tempVelocity.x) * max_XZspeed_afterHitInAir;
            if (Mathf.Abs(tempVelocity.z) > max_XZspeed_afterHitInAir)
                tempVelocity.z = Mathf.Sign(tempVelocity.z) * max_XZspeed_afterHitInAir;
            m_rigidBody.velocity = tempVelocity;
        }
        if (SingleInstance<BattleController>.Instance.hasConstantBallForce && IsOnGround)
        {
            m_rigidBody.AddForce(SingleInstance<BattleController>.Instance.constantBallForce, ForceMode.VelocityChange);
        }
        if (SingleInstance<BattleController>.Instance.keepPinballVelocityInSlowMotion && Time.timeScale > 0 &&
            SingleInstance<PinballUtility>.Instance.slowMotion.additionTimeScaleMultiplier != 1f)
        {
            // The 1.1 factor compounds every physics step while slow motion is active; the speed
            // cap right below bounds it.
            m_rigidBody.velocity *= 1.1f;
        }
        // Example: velocity (0, 0, 100) with a cap of 65 becomes (0, 0, 65), keeping its
        // direction.
        if (this.m_rigidBody.velocity.sqrMagnitude > currentMaxSpeed * currentMaxSpeed)
        {
            m_rigidBody.velocity = m_rigidBody.velocity.normalized * currentMaxSpeed;
        }
        if (SingleInstance<BattleController>.Instance.addBounceForceToPinball)
        {
            // Auto-bounce needs at least 1 second since any flipper kick and since the last
            // bounce, plus a grounded ball more than 10 units from the stage origin along z.
            if (Time.time - FlipperPhysicalLogic._lastKickBallTime > 1f && IsOnGround && Time.time - lastBounceTime > 1f)
            {
                if (Mathf.Abs(SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z) > 10f)
                    BounceVertically();
            }

            if (hitObjectAfterShooting)
            {
                //stop early jump
                if (m_rigidBody.transform.position.y > transform.lossyScale.y * 0.5f)
                    m_rigidBody.AddForce(Physics.gravity * 3.5f);
                Vector3 velocity = m_rigidBody.velocity;
                // On the strong bounce the ball rises straight up with no sideways drift.
                // Otherwise, sideways speed is held within ±30.
                if (!maxBounce)
                {
                    velocity.x = Mathf.Clamp(velocity.x, -30, 30);
                    velocity.z = Mathf.Clamp(velocity.z, -30, 30);
                }
                else if (!IsOnGround)
                {
                    velocity.x = 0;
                    velocity.z = 0;
                }
                m_rigidBody.velocity = velocity;
            }
        }

        // Shifts the history down one slot from the end, dropping the oldest entry, then writes
        // the current position into slot 0.
        for (int i = positionPastFrame.Length - 1; i > 0; i--)
        {
            ref Vector3 value = ref positionPastFrame[i];
            value = positionPastFrame[i - 1];
        }
        ref Vector3 newest = ref positionPastFrame[0];
        newest = transform.position;

    }

    public void ClearAttributeModifier()
    {
        densityAttribute.ClearModifier();
        radiusAttribute.ClearModifier();
        maxSpeedAttribute.ClearModifier();
    }

    public void PausePhysic()
    {
        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.isKinematic = true;
    }

    public void UnpausePhysic()
    {
        m_rigidBody.isKinematic = false;
    }

    public void Accelerate(float ratio)
    {
        // Example: a ratio of 0.2 scales velocity by 1.2; a negative ratio slows the ball down.
        m_rigidBody.velocity *= (1 + ratio);
    }

    public void Decelerate(float ratio)
    {
        // A ratio above 1 would reverse the ball, so the multiplier is floored at 0, which stops
        // it.
        float multiplier = 1 - ratio;
        if (multiplier < 0)
            multiplier = 0;
        m_rigidBody.velocity *= multiplier;
    }

    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
        // Re-seats the ball on the ground after any scale change, even when it is airborne, since
        // this always snaps the height.
        AdjustVerticalPositionOnGround();
    }

    public void ToggleTrail(bool show)
    {
        if (trail != null)
            trail.enabled = show;
    }

    public void ApplyBallPhysicalAttributes(bool instantly = false)
    {
        // Read before the scale changes, because IsOnGround depends on the current scale.
        bool isOnGround = IsOnGround;
        // Coroutines cannot start on an inactive object, so inactive balls always take the instant
        // path.
        if (instantly || !this.gameObject.activeInHierarchy)
        {
            if (changeScaleCoroutine != null)
            {
                StopCoroutine(changeScaleCoroutine);
            }
            // The radius attribute becomes a uniform scale, so a radius of 1.5 gives localScale
            // (1.5, 1.5, 1.5).
            transform.localScale = Vector3.one * radiusAttribute.CurrentValue;
            if (isOnGround)
            {
                AdjustVerticalPositionOnGround();
            }
            m_rigidBody.mass = GetMass();
            if (onPhysicAttributeApplied != null)
            {
                onPhysicAttributeApplied(this);
            }
        }
        else
        {
            if (changeScaleCoroutine != null)
            {
                StopCoroutine(changeScaleCoroutine);
            }
            changeScaleCoroutine = StartCoroutine(ChangeScaleCoroutine(Vector3.one * radiusAttribute.CurrentValue, 30, isOnGround));
        }
    }
    Coroutine changeScaleCoroutine;

    /// <summary>
    /// Each frame lerps from the current scale toward the target with t = elapsed/0.5, so it eases
    /// in and then snaps exactly at 0.5 seconds. Mass and the callback are applied only after the
    /// snap.
    /// </summary>
    IEnumerator ChangeScaleCoroutine(Vector3 targetScale, float speed, bool isOnGround)
    {
        float timer = 0.5f;
        float time = 0f;
        yield return new WaitUntil(() =>
        {
            if (time < timer)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, targetScale, time / timer);
                time += Time.deltaTime;
                return false;
            }
            transform.localScale = targetScale;
            return true;
        });
        if (isOnGround)
        {
            AdjustVerticalPositionOnGround();
        }
        m_rigidBody.mass = GetMass();
        if (onPhysicAttributeApplied != null)
        {
            onPhysicAttributeApplied(this);
        }
    }


    public float GetMass()
    {
        float radius = radiusAttribute.CurrentValue;
        float density = densityAttribute.CurrentValue;
        // Mass grows linearly with the radius attribute, not its volume. Example: radius 2 and
        // density 1.5 give mass 3.
        return radius * density;
    }

    public void AdjustVerticalPositionOnGround()
    {
        // Sets local y to half the scale, which is the resting height that IsOnGround's 0.51
        // margin is built around.
        this.transform.localPosition = new Vector3(transform.localPosition.x, transform.localScale.y * 0.5f, transform.localPosition.z);
    }

    public void OnShoot()
    {
        // Fetches the Rigidbody directly, so this also works if called before Awake has cached
        // m_rigidBody.
        var rb = this.gameObject.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.constraints = rigidbody_constraint_air;
        rb.useGravity = true;
        if (trail != null)
            trail.enabled = true;
        // Called without instantly, so on an active ball the size change animates during flight.
        ApplyBallPhysicalAttributes();
    }

    public void LandOnGround()
    {
        // Landing counts as a hit, so the airborne clamps apply to every later flight until the
        // ball is retrieved.
        hitObjectAfterShooting = true;
        AdjustVerticalPositionOnGround();
        m_rigidBody.constraints = rigidbody_constraint_ground;
        if (SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints)
        {
            // Clears only the Y freeze bit, leaving any other ground constraints in place.
            m_rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
        }
        m_rigidBody.isKinematic = false;
        if (!enableTrailOnGround && trail != null)
            trail.enabled = false;
        if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy)
        {
            // Rain removes a quarter of the speed on each landing; the splash effect is placed
            // just above the floor at y 0.1.
            m_rigidBody.velocity *= 0.75f;
            if (ballHitRainyGroundFX != null)
            {
                Vector3 pos = transform.position;
                pos.y = 0.1f;
                Instantiate(ballHitRainyGroundFX, pos, ballHitRainyGroundFX.transform.rotation);
            }
        }
        if (onLandOnGround != null)
        {
            onLandOnGround(this);
        }
        if (OnLandOnground != null)
        {
            OnLandOnground(this);
        }
        // Same distance and kick-cooldown rule as the auto-bounce in FixedUpdate, but without the
        // 1-second bounce cooldown.
        if (SingleInstance<BattleController>.Instance.addBounceForceToPinball && Time.time - FlipperPhysicalLogic._lastKickBallTime > 1f)
        {
            if (Mathf.Abs(SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z) > 10f)
                BounceVertically();
        }
    }

    float lastFireOnGroundTime = -99;
    public void LeaveGround()
    {
        //when shoot, pinball should leave ground
        m_rigidBody.constraints = RigidbodyConstraints.None;
        SetHomingTarget(null, 0f);
    }

    void BounceVertically()
    {
        // Calls 1–6 are normal bounces, call 7 sets maxBounce, and call 8 wraps to 0 with
        // maxBounce false and fires the shockwave below, then the cycle repeats.
        bounceIndex++;
        maxBounce = false;
        if (bounceIndex > maxBounceIndex)
            bounceIndex = 0;
        else if (bounceIndex == maxBounceIndex)
            maxBounce = true;
        lastBounceTime = Time.time;

        if (bounceHeap == null)
        {
            // Created lazily once and reused, so the overlap query allocates nothing later. It
            // holds at most 15 enemies per shockwave.
            bounceHeap = new Collider[15];
            bounceDamageData = CalculatedDamageData.One;
            bounceDamageData.damage = 15;
        }

        if (bounceIndex == 0)
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(1f, 0.8f, 45);

            if (fx_maxBounce_prefab == null)
                fx_maxBounce_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Explosion_Ground_Smoke_Large");
            if (fx_maxBounce_prefab != null)
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_maxBounce_prefab, transform.position, fx_maxBounce_prefab.transform.rotation, null);

            // Each enemy within 4 units is knocked down for 6 seconds and takes 15 damage, through
            // whichever IFaintable and IOnAppyDamage handlers it has.
            int count = Physics.OverlapSphereNonAlloc(transform.position, 4f, bounceHeap, GlobalSettings.enemyLayer);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    GameObject go = bounceHeap[i].gameObject;
                    ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.FallDown(6f, false, true, FallDownAnimWay.random));
                    ExecuteEvents.Execute<IOnAppyDamage>(go, null, (x, y) => x.OnApplyDamage(bounceDamageData, true));
                }
            }
        }
        float multiplier = 50f;
        if (maxBounce)
            multiplier *= 2.5f;
        // Upward velocity change of -gravity.y × multiplier. With the default -9.81 that is about
        // 490 normally and about 1226 on the strong bounce. The speed cap in the next FixedUpdate
        // bounds it.
        m_rigidBody.AddForce(-Vector3.up * Physics.gravity.y * multiplier, ForceMode.VelocityChange);
    }

    public virtual void PlayHitSound(ref AudioClip[] clips, bool playSpecificAudio)
    {
        // Uses real time, so the 0.35-second limit holds even in slow motion or when paused.
        if (m_Audio != null && Time.realtimeSinceStartup - lastPlayHitSFXTime > minPlayHitSFXInterval)
        {
            lastPlayHitSFXTime = Time.realtimeSinceStartup;
            if (!playSpecificAudio)
            {
                AudioManager.PlayAudio(m_Audio, clips, false);
            }
            else
            {
                // Example: melody {2, 0, 1} plays clips[2], then clips[0], then clips[1], then
                // wraps. An out-of-range note still advances the cursor and uses up the interval
                // without playing anything.
                if (melody.Length > 0)
                {
                    if (curretnNoteID >= melody.Length)
                    {
                        curretnNoteID = 0;
                    }
                    currentNote = melody[curretnNoteID];
                    curretnNoteID++;
                    if (currentNote >= clips.Length)
                    {
                        Debug.LogError("Melody of disc ball is beyond preset audio clip length.");
                        return;
                    }
                    AudioManager.PlayAudio(m_Audio, clips[currentNote], false);
                }
                else
                {
                    AudioManager.PlayAudio(m_Audio, clips, false);
                }
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        if (m_rigidBody != null && m_rigidBody.isKinematic)
            return;

        // Touching any enemy ends homing, so the ball does not keep steering after reaching a
        // target.
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            SetHomingTarget(null, 0f);
        }

        // The 0.1-second gap stops several ground contacts in one bounce from running LandOnGround
        // repeatedly.
        if ((1 << other.gameObject.layer).HasLayer(GlobalSettings.groundLayer) && Time.time - lastFireOnGroundTime > 0.1f)
        {
            lastFireOnGroundTime = Time.time;
            LandOnGround();
        }

        // check gene quests
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer) && other.gameObject.GetComponent<ZombieLogic>() != null)
        {
            quest_ballHitObject = true;
        }
        if (other.gameObject.HasLayer(GlobalSettings.flipperLayer) && other.gameObject.GetComponent<FlipperGameLogic>() != null)
        {
            // On flipper contact, the outcome is scored by flag state. A launched ball that hit no
            // zombie counts as a negative impact. A ball neither launched nor on a flipper yet,
            // that hit nothing, counts as a whiff and a miss. Any zombie hit counts toward
            // accuracy.
            if (quest_ballWasLaunched && !quest_ballHitObject)
            {
                Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallNegativeImpact);
            }
            if (!quest_ballWasLaunched && !quest_ballHasTouchedFlipper && !quest_ballHitObject)
            {
                Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallWhiff);
                SingleInstance<BattleController>.Instance.accuracyMisses++;
            }
            if (quest_ballHitObject)
                SingleInstance<BattleController>.Instance.accuracyHits++;
            // Marks the ball as back on a flipper. quest_ballHitObject is left as is here.
            quest_ballWasLaunched = false;
            quest_ballHasTouchedFlipper = true;
        }
        // Only the first qualifying hit after shooting enters here. Flipper and default-layer
        // contacts do not count as that first hit.
        if (!hitObjectAfterShooting && !other.gameObject.HasLayer(GlobalSettings.flipperLayer | GlobalSettings.defaultLayer))
        {
            hitObjectAfterShooting = true;
            if (!IsOnGround && other.gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                AudioManager.PlayAudio(m_Audio, sfx_zombieHitByLaunchedBall, false);
                bool keepDefaultLogic = true;
                // Subscribers can set keepDefaultLogic to false to replace the default knockdown,
                // which uses the cannon's shootingFaintTime.
                if (onPinballHitZombieFromBallistaShoot != null)
                {
                    onPinballHitZombieFromBallistaShoot(this, other.gameObject, ref keepDefaultLogic);
                }
                if (keepDefaultLogic)
                {
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x
                    .FallDown(SingleInstance<BattleController>.Instance.Cannon.shootingFaintTime, false, true, FallDownAnimWay.random));
                }
            }
        }
        // Bitmask test of the other object's layer. The generic mask wins when a layer is in both
        // masks.
        if ((1 << other.gameObject.layer & playHitSFXLayer.value) != 0)
        {
            PlayHitSound(ref audio_generic_hitObject, false);
        }
        else if ((1 << other.gameObject.layer & playSpecificSFXlayer.value) != 0)
        {
            PlayHitSound(ref audio_specific_hitObject, true);
        }
        if (OnBallHitObject != null)
        {
            OnBallHitObject(this.gameObject, other.gameObject);
        }
    }

    /// <summary>
    /// Triggers only clear homing and raise OnBallHitObject; they never count as landing, quest
    /// progress or the first hit.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            SetHomingTarget(null, 0f);
        }
        if (OnBallHitObject != null)
        {
            OnBallHitObject(this.gameObject, other.gameObject);
        }
    }

    public virtual void OnRetrieved()
    {
        // Clears constraints and homing before freezing the body, so the next OnShoot or
        // LandOnGround sets constraints from scratch.
        LeaveGround();
        IsAtCenterOfBothFlippers = false;
        hitObjectAfterShooting = false;
        gravityForce = Vector3.forward;
        m_rigidBody.isKinematic = true;
        m_rigidBody.velocity = Vector3.zero;
        bounceIndex = 0;
    }

    #region Elemental 
    public ElementType GetElement()
    {
        return ElementType.None;
    }
    public void SetElement(ElementType element)
    {
        if (fx_beamLight_instance != null)
            fx_beamLight_instance.SetElement(element);
    }
    #endregion

    public delegate void BallPhysicEvent(GameObject sender, GameObject target);
    /// <summary>
    /// Raised for every collision and trigger contact that gets past the kinematic check, on all
    /// ball instances; sender is the ball's GameObject.
    /// </summary>
    public static event BallPhysicEvent OnBallHitObject;

    bool isClone;

    public void SetClone(bool clone)
    {
        // Clones skip publishing their state to BattleController in FixedUpdate.
        isClone = clone;
        if (isClone && fx_beamLight_instance != null)
        {
            Destroy(fx_beamLight_instance.gameObject);
        }
    }

    public void SetHomingTarget(GameObject _target, float duration)
    {
        homing_target = _target;
        // Passing null, or a target with a zero duration, ends homing; FixedUpdate then clears the
        // target on its next step.
        if (homing_target == null)
        {
            homing_timer = 0f;
            if (homing_fx_instance != null)
                homing_fx_instance.gameObject.SetActive(false);
        }
        else
            homing_timer = duration;
    }

    public void ShowHomingVfx(GameObject prefab)
    {
        // The effect is created once as a child of the ball and later only toggled, so a different
        // prefab passed afterwards is ignored.
        if (homing_fx_instance == null && prefab != null)
            homing_fx_instance = Instantiate(prefab, transform);

        if (homing_fx_instance != null)
            homing_fx_instance.gameObject.SetActive(true);
    }
}

/*
 * Gives a cloned drone ball a timed homing behaviour and lets the original ball reflect the
 * drone's state. On a clone, Awake and OnEnable turn tracing on, Update alternates between a
 * tracing window of maxAutoTraceDuration and a level-scaled cooldown, and FixedUpdate steers
 * toward currentTarget. FindAutoTraceTarget scans for enemies and holds the ball kinematic for
 * waitForTraceTime once one is locked, while OnTriggerEnter damages struck enemies and retargets
 * when the locked one is hit. On the original ball, Update only toggles the shield effect and doll
 * visibility depending on whether the clone is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_AutoTraceClone : BallModifier_Clone
{
    [Header("AutoTrace")]
    public bool canAutoTrace;
    /// <summary>
    /// Counts down in FixedUpdate after a target is locked; the ball stays kinematic and is not
    /// pushed until it reaches zero.
    /// </summary>
    private float waitForTraceTimer;
    /// <summary>
    /// Time of the last target scan; FixedUpdate and FindAutoTraceTarget both compare against it so
    /// scans run at most once per findTargetInterval.
    /// </summary>
    private float lastAutoTraceTime;
    public float findTargetRadius = 10f;
    public float findTargetInterval = 0.2f;
    public float traceForce = 0.5f;
    public float drone_baseDamageMultiplier = 0.3f;
    public float drone_damageIncrement = 0.1f;
    public GameObject fx_hit;
    public float maxAutoTraceDuration = 6f;
    public float baseAutoTraceCooldown = 20f;
    public float autoTraceCooldownReduction = -2f;

    public float waitForTraceTime = 0.5f;
    /// <summary>
    /// Reused result buffer for the non-allocating overlap query, so at most 10 overlapping
    /// colliders are considered per scan.
    /// </summary>
    private Collider[] autoTraceTargetsHeap;

    private Transform currentTarget;


    /// <summary>
    /// The reduction is negative, so the cooldown shrinks with level: level 1 gives 20 seconds,
    /// level 4 gives 20 + 3 × -2 = 14 seconds.
    /// </summary>
    public float AutoTraceCooldown
    {
        get
        {
            return baseAutoTraceCooldown + (level - 1) * autoTraceCooldownReduction;
        }
    }

    /// <summary>
    /// Handed to the clone in CreateClone; with defaults, level 3 gives 0.3 + 2 × 0.1 = 0.5.
    /// </summary>
    private float DroneDamageMultiplier
    {
        get
        {
            return drone_baseDamageMultiplier + (level - 1) * drone_damageIncrement;
        }
    }

    private TrailRenderer trail;

    protected override void Awake()
    {
        base.Awake();

        autoTraceTargetsHeap = new Collider[10];

        trail = GetComponent<TrailRenderer>();

        // A clone starts in tracing mode with its doll and main visuals hidden, on the layer that
        // ignores zombies, and with its collider, shield effect and trail enabled.
        if (pinballGameLogic != null && pinballGameLogic.IsClone)
        {
            if (ball_doll != null)
                ball_doll.gameObject.SetActive(false);
            if (ball_main != null)
                ball_main.gameObject.SetActive(false);

            canAutoTrace = true;

            (pinballGameLogic).gameObject.layer = ingoreZombieBallLayer;
            GetComponent<Collider>().enabled = true;

            if (fx_lightingShield_instance != null)
                fx_lightingShield_instance.SetActive(true);

            trail.enabled = true;
        }

        // Starts the first phase that Update measures against maxAutoTraceDuration or
        // AutoTraceCooldown.
        lastSwitchTime = Time.time;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (pinballGameLogic != null && pinballGameLogic.IsClone && canAutoTrace)
        {
            FindAutoTraceTarget();
        }
    }

    float lastSwitchTime;
    protected override void Update() {
        base.Update();

        if (pinballGameLogic != null) {
            if (!pinballGameLogic.IsClone) {
                // Original ball: the shield effect shows while the clone is active, and the doll
                // is brought back once the clone is gone.
                if (cloneBall != null && cloneBall.activeSelf) {
                    fx_lightingShield_instance.SetActive(true);

                } else {
                    if (ball_doll != null && !ball_doll.gameObject.activeInHierarchy) {
                        ball_doll.gameObject.SetActive(true);
                    }
                    fx_lightingShield_instance.SetActive(false);
                }

            } else { //is drone

                // The two branches form a cycle, each switch resetting lastSwitchTime. After
                // AutoTraceCooldown without tracing, tracing resumes with the trail on and the
                // doll hidden; after maxAutoTraceDuration of tracing it stops, the doll returns
                // and the body is made non-kinematic, since FindAutoTraceTarget may have left it
                // kinematic during the wait.
                if (!canAutoTrace && Time.time - lastSwitchTime > AutoTraceCooldown) {
                    lastSwitchTime = Time.time;
                    canAutoTrace = true;
                    trail.enabled = true;
                    if (ball_doll != null)
                        ball_doll.gameObject.SetActive(false);

                } else if (canAutoTrace && Time.time - lastSwitchTime > maxAutoTraceDuration) {
                    lastSwitchTime = Time.time;
                    canAutoTrace = false;
                    trail.enabled = false;
                    if (ball_doll != null)
                        ball_doll.gameObject.SetActive(true);

                    pinballPhysicLogic.MyRigidBody.isKinematic = false;
                }
            }
        }
    }

    void FixedUpdate() {
        if (isPaused) {
            return;
        }

        if (!canAutoTrace) {
            return;
        }

        // A target that has been deactivated counts as lost and triggers a rescan below.
        if (currentTarget != null && currentTarget.gameObject.activeSelf) {
            if (waitForTraceTimer > 0) {
                waitForTraceTimer -= Time.deltaTime;
            } else {
                pinballPhysicLogic.MyRigidBody.isKinematic = false;
                Vector3 direction = currentTarget.position - pinballGameLogic.transform.position;

                // The raw offset is the push, so the pull grows with distance; only within one
                // unit is it raised to unit length. With traceForce 0.5, a target 4 units away
                // adds 2 units per second of velocity per step, one 0.5 units away adds 0.5.
                if (direction.sqrMagnitude < 1f) {
                    direction = direction.normalized;
                }
                pinballPhysicLogic.MyRigidBody.AddForce(direction * traceForce, ForceMode.VelocityChange);
            }
        } else {
            if (Time.time - lastAutoTraceTime > findTargetInterval) {
                FindAutoTraceTarget();
            }
        }
    }

    protected override void CreateClone()
    {
        base.CreateClone();

        if (cloneBallGameLogic != null)
        {
            // The clone made by the base class deals damage scaled by DroneDamageMultiplier.
            cloneBallGameLogic.DamageMultiplier = DroneDamageMultiplier;
        }
    }

    /// <summary>
    /// Clears currentTarget first, so a throttled or blocked scan leaves the ball with no target
    /// and FixedUpdate retries later.
    /// </summary>
    private void FindAutoTraceTarget() {
        Transform previousTarget = currentTarget;
        currentTarget = null;

        if (canAutoTrace && Time.time - lastAutoTraceTime > findTargetInterval) {
            lastAutoTraceTime = Time.time;
            float maxSqrDistance = 0f;
            int targetIndex = -1;

            int count = Physics.OverlapSphereNonAlloc(transform.position, findTargetRadius, autoTraceTargetsHeap, GlobalSettings.enemyLayer);

            for (int i = 0; i < count; i++) {
                // The enemy just struck or lost is skipped so retargeting moves to a different
                // one.
                if (autoTraceTargetsHeap[i].transform == previousTarget)
                    continue;

                float sqrDistance = CustomMethods.GetSquaredHorizontalDistance(transform.position, autoTraceTargetsHeap[i].transform.position);

                // Picks the enemy farthest away horizontally, not the nearest; starting from 0
                // means an enemy directly above or below the ball is never picked.
                if (sqrDistance > maxSqrDistance) {
                    targetIndex = i;
                    maxSqrDistance = sqrDistance;
                }
            }

            if (targetIndex >= 0) {
                // do a raycast to check if there is an obstacle between the ball and the target
                RaycastHit hit;
                Vector3 direction = autoTraceTargetsHeap[targetIndex].transform.position - pinballGameLogic.transform.position;

                // A destructible or unwalkable collider in the way rejects the whole scan instead
                // of trying the next candidate.
                if (Physics.Raycast(pinballGameLogic.transform.position, direction.normalized, out hit, direction.magnitude, GlobalSettings.destructable | GlobalSettings.unwalkableLayer))
                    return;

                currentTarget = autoTraceTargetsHeap[targetIndex].transform;
                waitForTraceTimer = waitForTraceTime;
                // Freezes the ball until waitForTraceTimer runs out in FixedUpdate.
                pinballPhysicLogic.MyRigidBody.isKinematic = true;
            }

        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
        {
            // Each trigger hit on hitLayer spawns the hit effect one unit above the target,
            // damages it, calls ConsumeDirectShoot(2) and puts it into a one second mid hit
            // recovery.
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position + Vector3.up);
            pinballGameLogic.ApplyDamageToTarget(other.gameObject);
            pinballGameLogic.ConsumeDirectShoot(2);

            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, delegate (IFaintable x, BaseEventData y) { x.EnterHitRecovery(1f, HitDegree.mid, HitAnimWay.normal, false); });

            // Striking the locked target makes the ball pick another, since the previous target is
            // excluded from the scan.
            if (canAutoTrace && other.transform == currentTarget)
            {
                FindAutoTraceTarget();
            }
        }
    }
}

/*
 * Marks the first enemy the ball hits after a flipper touch and, for a limited time, pulls the
 * ball back toward it so it strikes the same enemy again. HitTarget sets the mark and counts
 * consecutive hits, and FixedUpdate moves the mark effect, expires it and applies the pull.
 * DecorateDamageToTarget raises damage on the marked enemy, lowers it on others, and adds a bonus
 * and a crit at set hit counts. A flipper touch re-arms marking and refills the rehit budget,
 * while fever pauses the whole behaviour.
 */
using UnityEngine;

public class BallModifier_Rehit : BallModifier
{
    /// <summary>
    /// Number of hits in a row on the same object; reset when another enemy is hit or when the
    /// count passes critHitTreshold.
    /// </summary>
    private int continuousHitCount = 0;

    [Header("Rehit")]
    public bool canRehit = true;

    public float markDuration = 15f;
    public int maxRehitNum = 2;
    public float rehitForce = 0.5f;
    public float cancelHitTime = 1.5f;
    public float rehitDistance = 2.8f;
    public float baseDamageOnMainTarget = .5f;
    public float damageOnMainTargetIncrement = .1f;
    public float damageReductionOnOtherTarget = 0.5f;

    [Header("Mark")]
    public GameObject fx_mark;

    [Header("3 hit Damage Boost")]
    public bool doDamageBoost;
    public int damageBoostThreshold = 3;
    public float damageBoost_extraDamageBase = 1.5f;
    public float damageBoost_extraDamageIncrement = 0.5f;
    private BattleInfo info_damageBoost;

    [Header("5 hit Crit Hit")]
    public bool doCrit;
    public int critHitTreshold = 5;
    public float hitbackForce = 1500000f;
    public GameObject fx_slash_prefab;
    private BattleInfo info_crit;

    private Transform currentTarget;
    /// <summary>
    /// Offset from the marked enemy's position to where the mark effect floats; it is computed once
    /// in ChangeTarget.
    /// </summary>
    private Vector3 targetTopPositionOffset;

    private GameObject lastHitTarget;
    /// <summary>
    /// Marking is allowed once per flipper touch: HitTarget clears this flag and the flipper event
    /// sets it again.
    /// </summary>
    private bool canAddMark = true;
    private float lastMarkTargetTime;
    private float lastHitTime;
    private bool isRehitting;
    /// <summary>
    /// Pulls left for the current mark; ChangeTarget and each flipper touch refill it from
    /// maxRehitNum.
    /// </summary>
    private int curRehitNum;

    public bool IsRehitting
    {
        get { return this.isRehitting; }
    }
    public int CurRehitNum
    {
        get
        {
            return this.curRehitNum;
        }
    }

    private float DamageMultiplierOnMainTarget
    {
        // Extra multiplier on the marked enemy: 0.5 at level 1, 0.7 at level 3 and 0.9 at level 5
        // with the defaults.
        get { return this.baseDamageOnMainTarget + (this.level - 1) * this.damageOnMainTargetIncrement; }
    }

    private float ExtraDamageMultplier
    {
        // Bonus factor on the Attack attribute, capped after level 3: 1.5 at level 1, 2.0 at level
        // 2 and 2.5 from level 3 on.
        get { return damageBoost_extraDamageBase + Mathf.Min(this.level - 1, 2) * this.damageBoost_extraDamageIncrement; }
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
            // The rehit budget is 2 plus the level, so 3 at level 1 and 7 at level 5; the setter
            // turns the boost and crit flags on but never off.
            this.maxRehitNum = 2 + level;
            if (this.level >= 3)
            {
                this.doDamageBoost = true;
            }
            if (this.level >= 5)
            {
                this.doCrit = true;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Pre-fills the effect pool with 30 dance effects; the labels below are formatted once
        // from the thresholds, giving "Lucky 3" and "Lucky 555" with the defaults.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.dance, 30);

        info_damageBoost = new BattleInfo(string.Format("Lucky {0}", this.damageBoostThreshold), Color.yellow, 55f);
        info_crit = new BattleInfo(string.Format("Lucky {0}{0}{0}", this.critHitTreshold), Color.yellow, 55f);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.canRehit = true;
        if (this.fx_mark != null)
        {
            this.fx_mark.SetActive(false);
        }
        // The flipper event is static, so each enabled instance subscribes here and must
        // unsubscribe in OnDisable to stop receiving calls.
        FlipperPhysicalLogic.OnFlipperTouchBall += this.FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.canAddMark = true;
        // Disabling drops the mark and re-arms marking, so the next enable starts without a
        // target.
        this.ChangeTarget(null);
        FlipperPhysicalLogic.OnFlipperTouchBall -= this.FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    private void FixedUpdate()
    {
        // isPaused is set during fever and freezes mark expiry and the pull.
        if (this.isPaused)
        {
            return;
        }

        if (this.currentTarget != null)
        {
            if (this.fx_mark != null)
            {
                //update position
                this.fx_mark.transform.position = this.currentTarget.transform.position + this.targetTopPositionOffset;
            }

            //check mark time
            if (Time.time - lastMarkTargetTime > markDuration)
            {
                // The mark expires markDuration seconds after it was set; with 15 s, a mark placed
                // at time 10 is cleared on the first unpaused fixed step after 25.
                this.ChangeTarget(null);
            }
        }

        if (this.canRehit && this.currentTarget != null && currentTarget.gameObject.activeSelf)
        {
            //check if inside the battle
            Vector3 ballPosition = this.pinballGameLogic.transform.position;
            // A ball at or beyond one unit short of the stage's z position stops the pull.
            if (ballPosition.z >= SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 1)
            {
                //cancel rehit
                this.CancelRehit();
            }

            //check time
            if (Time.time - this.lastHitTime > this.cancelHitTime)
            {
                //cancel rehit
                this.CancelRehit();
            }

            if (isRehitting)
            {
                Vector3 direction = this.currentTarget.position - this.pinballGameLogic.transform.position;
                // Within one unit the direction is normalised, so the push does not fade near the
                // target; farther away the raw vector is used, so a target 3 units away gets 3 *
                // 0.5 = 1.5 velocity change per step.
                if (direction.sqrMagnitude < 1f)
                {
                    direction = direction.normalized;
                }
                //force it
                this.pinballPhysicLogic.MyRigidBody.AddForce(direction * this.rehitForce, ForceMode.VelocityChange);
            }
            else
            {
                // When not yet pulling, a pull starts once the squared distance exceeds
                // rehitDistance, so with 2.8 the ball must be more than about 1.67 units away.
                float distSqr = (this.currentTarget.position - this.pinballGameLogic.transform.position).sqrMagnitude;
                if (distSqr > rehitDistance)
                {
                    this.Rehit(this.currentTarget);
                }
            }

        }
        else
        {
            // When rehit is off or the mark is gone, any pull stops; the mark is cleared only if
            // it is missing or inactive, so a cancelled rehit keeps the mark until it expires or
            // is hit again.
            if (this.isRehitting)
            {
                CancelRehit();
            }
            if (this.currentTarget == null || !this.currentTarget.gameObject.activeSelf)
            {
                ChangeTarget(null);
            }
        }
    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target)
    {
        base.DecorateDamageToTarget(ref data, target);

        // While a mark exists, the marked enemy takes 1 + DamageMultiplierOnMainTarget times the
        // damage and other enemies take less; at level 1, 100 becomes 150 on the mark and 50
        // elsewhere.
        if (this.currentTarget != null)
        {
            if (target.transform == currentTarget)
            {
                data.damage = (int)(data.damage * (1f + this.DamageMultiplierOnMainTarget));
            }
            else
            {
                data.damage = (int)(data.damage * (1f - this.damageReductionOnOtherTarget));
            }
        }

        if (this.doDamageBoost)
        {
            // Compares continuousHitCount + 1 with the threshold, so with 3 the bonus applies
            // while the count stands at 2; with Attack 40 at level 3 it adds 2.5 * 40 = 100.
            if (target.transform == this.currentTarget && this.continuousHitCount + 1 == this.damageBoostThreshold)
            {
                data.damage = data.damage + (int)(this.ExtraDamageMultplier * owner.GetAttribute(AttributeType.Attack).CurrentValue);
                InfoQueue infoQueue = target.GetComponent<InfoQueue>();
                if (infoQueue != null)
                {
                    infoQueue.Enqueue(this.info_damageBoost);
                }
            }
        }

        if (this.doCrit)
        {
            if (target.transform == this.currentTarget && this.continuousHitCount + 1 == this.critHitTreshold)
            {
                // A hit that is already critical gets no extra crit damage or knockback, but the
                // crit label is still queued.
                if (!data.isCritical)
                {
                    data.isCritical = true;
                    data.damage = data.damage + (int)(data.baseDamage * owner.GetAttribute(AttributeType.Crit).CurrentValue);
                    if (this.fx_slash_prefab != null)
                    {
                        // The slash faces horizontally from the ball's last recorded position
                        // toward the enemy and is placed one unit above it; the same direction
                        // drives the knockback, which is applied only when a slash prefab is set.
                        Vector3 hitDirection = target.transform.position - this.pinballPhysicLogic.LastestPastFrame;
                        hitDirection.y = 0;
                        hitDirection.Normalize();
                        Vector3 fxSlashPosition = target.transform.position;
                        fxSlashPosition.Set(fxSlashPosition.x, fxSlashPosition.y + 1, fxSlashPosition.z);
                        Quaternion rotation = Quaternion.LookRotation(hitDirection, Vector3.up);

                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fx_slash_prefab, fxSlashPosition, rotation, null);

                        Rigidbody enemyBody = target.GetComponent<Rigidbody>();
                        enemyBody.AddForce(hitbackForce * hitDirection);
                    }
                }
                InfoQueue infoQueue = target.GetComponent<InfoQueue>();
                if (infoQueue != null)
                {
                    infoQueue.Enqueue(this.info_crit);
                }
            }
        }

        // Once the count reaches critHitTreshold (5 by default), it restarts at 0, so the bonus
        // and crit cycle repeats.
        if (this.continuousHitCount + 1 > critHitTreshold)
        {
            this.continuousHitCount = 0;
        }
    }

    private void Rehit(Transform target)
    {
        this.isRehitting = true;
        // Each pull costs one from the budget, and reaching 0 cancels the pull at once, so a
        // budget of 3 gives two pulls that actually run.
        this.curRehitNum--;

        if (curRehitNum <= 0)
        {
            this.CancelRehit();
        }
    }

    private void ChangeTarget(Transform target)
    {
        this.currentTarget = target;
        if (this.currentTarget != null)
        {
            this.lastMarkTargetTime = Time.time;
            // The offset is twice the target's relative physics top plus two units up, so the mark
            // floats above both tall and short enemies.
            this.targetTopPositionOffset = 2f * ObjectPhysicScale.GetGameObjectRelateivePhysicTop(this.currentTarget.gameObject) + Vector3.up * 2;
            if (this.fx_mark != null)
            {
                this.fx_mark.transform.position = this.currentTarget.transform.position + this.targetTopPositionOffset;
                this.fx_mark.transform.rotation = Quaternion.identity;
                // Reparenting to the battle controller keeps the shown mark from following the
                // ball; clearing the target puts it back under the ball with unit scale.
                this.fx_mark.transform.SetParent(SingleInstance<BattleController>.Instance.transform);
                this.fx_mark.SetActive(true);
            }
            this.canRehit = true;
        }
        else
        {
            if (this.fx_mark != null && this.fx_mark.activeSelf)
            {
                this.fx_mark.transform.SetParent(this.transform);
                this.fx_mark.transform.localScale = Vector3.one;
                this.fx_mark.SetActive(false);
            }
            this.canRehit = false;
        }
        // Every target change, including clearing, refills the budget and stops any pull in
        // progress.
        this.curRehitNum = this.maxRehitNum;
        this.isRehitting = false;
    }

    private void CancelRehit()
    {
        this.isRehitting = false;
        this.canRehit = false;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        // Only enemy-layer hits count for marking, rehit and the hit chain.
        if (CustomMethods.HasLayer(1 << target.layer, GlobalSettings.enemyLayer))
        {
            if (canAddMark && this.currentTarget == null)
            {
                this.canAddMark = false;
                this.ChangeTarget(target.transform);
            }
            //rehit enabled?
            if (target.transform == this.currentTarget)
            {
                // Hitting the marked enemy again turns rehit back on after a cancel.
                this.canRehit = true;
            }
            //if rehit enabled
            if (this.canRehit)
            {
                // Restarts the cancelHitTime window that FixedUpdate checks.
                this.lastHitTime = Time.time;

                if (target == this.lastHitTarget)
                {
                    //rehit on same target, add next time number
                    this.continuousHitCount++;
                }
                else
                {
                    //new enemy, reset the hit count
                    this.lastHitTarget = target;
                    this.continuousHitCount = 0;
                }

                if (this.currentTarget != null && target.transform == this.currentTarget)
                {
                    // A hit on the mark ends the current pull; FixedUpdate starts the next one
                    // once the ball moves past rehitDistance.
                    this.isRehitting = false;
                }
            }
        }
    }

    public override void EnterFever(float duration = 99f)
    {
        base.EnterFever(duration);
        this.isPaused = true;
        // Fever pauses FixedUpdate and stops any pull; ExitFever only lifts the pause, so rehit
        // stays off until the mark is hit again or a new mark is set.
        this.CancelRehit();
    }
    public override void ExitFever()
    {
        base.ExitFever();
        this.isPaused = false;
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        // The static event fires for any ball, so only touches on this modifier's own ball re-arm
        // marking and refill the budget.
        if (ball == this.pinballPhysicLogic)
        {
            this.canAddMark = true;
            this.curRehitNum = this.maxRehitNum;
        }
    }
}

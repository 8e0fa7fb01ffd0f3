/*
 * Turns the ball into a charged knock-down ball when a flipper touches it or fever ends, and back
 * to normal when the ball is retrieved, disabled or its rolling energy runs out. While charged,
 * the ball is moved to a separate layer and its trigger contacts run HitTarget. Each enemy hit
 * knocks the target down or forces a hit recovery, applies damage and raises the rolling count.
 * Kills raise the energy limit, and once the count reaches the limit the charge ends. The count
 * and limit are reset each time the ball becomes charged.
 */
using System;
using UnityEngine;

/// <summary>
/// 打倒
/// 
/// 強化攻擊回滾效果
/// 球體撞擊敵人後會觸發敵人倒地，並與其他敵人反應(像跑馬計數一樣的算法 計數器)
/// 觸發的敵人倒地, 一定計數內的敵人不會受傷且能穿透
/// 超過計數的敵人依然能受到攻擊 計數歸零
/// </summary>
public class BallModifier_KnockDown : BallModifier
{
    public enum Mode { notCharged, charged }
    
    public GameObject fx_ballHit_prefab;
    //Battle
    protected int lastKnockDownZombieFrame;
    /// <summary>
    /// Rolling limit for the current charge; it starts at MaxRollingEnergy and grows with each
    /// kill.
    /// </summary>
    protected int currentmaxRollingEnergy;
    /// <summary>
    /// Knock-downs and hit recoveries counted during the current charge.
    /// </summary>
    protected int currentRollingNum;
    protected Mode mode;
    protected Collider pinballCollider;

    //Best 2 second
    public float baseFaintDuration = 4;
    //Best 0.5 second
    public float faintDurationIncrement = 0.5f;

    //Best 1500f
    public float hitForce = 2500f;

    [Header("KnockDown")]
    //Best 3
    public int baseMaxRollingEnergy = 3;
    //Best 1
    public int maxRollingIncrement = 1;

    //Best 1
    public int extraRollingEnergyPerKill = 1;

    #region Property
    /// <summary>
    /// With the defaults level 3 gives 3 + 2 * 1 = 5 hits per charge.
    /// </summary>
    protected int MaxRollingEnergy { get { return baseMaxRollingEnergy + ((level - 1) * maxRollingIncrement); } }

    /// <summary>
    /// With the defaults level 3 gives 4 + 2 * 0.5 = 5 seconds.
    /// </summary>
    public float faintDuration{get {return baseFaintDuration + (level - 1) * faintDurationIncrement; } }
    #endregion
    #region Inherit Method
    protected override void Awake()
    {
        base.Awake();
        // Kept for NormalBounceLogic.CheckBallHitModifier in HitTarget.
        pinballCollider = this.pinballGameLogic.GetComponent<Collider>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
        currentmaxRollingEnergy = MaxRollingEnergy;
        currentRollingNum = 0;
        pinballGameLogic.delegateOnBallRetrieved += OnPinballRetrieved;

        ChangeMode(Mode.notCharged);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // The null check lets OnDisable run when the ball logic is already gone; the static
        // flipper event below is removed either way.
        if(pinballGameLogic!=null) {
            ChangeMode(Mode.notCharged);
            pinballGameLogic.delegateOnBallRetrieved -= OnPinballRetrieved;
        }

        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;

    }

    void OnPinballRetrieved(PinballGameLogic _pinballGameLogic) {
        ChangeMode(Mode.notCharged);
    }

    protected virtual void ChangeMode(Mode _mode)
    {
        mode = _mode;
        if (mode == Mode.notCharged)
        {
            // Restores the ball's normal layer; the count and limit are left as they are until the
            // next charge resets them.
            pinballGameLogic.gameObject.layer = ballLayer;
        }
        else if (mode == Mode.charged)
        {
            pinballGameLogic.gameObject.layer = ingoreZombieBallLayer;
            // Each new charge starts with an empty count and a fresh level-based limit.
            currentRollingNum = 0;
            currentmaxRollingEnergy = MaxRollingEnergy;
        }
    }

    public override void ExitFever()
    {
        base.ExitFever();
        ChangeMode(Mode.charged);
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        if (mode == Mode.charged)
        {
            // A squared speed below 9 means slower than 3 units per second; such contacts are
            // ignored.
            if (target == null || pinballPhysicLogic.MyRigidBody.velocity.sqrMagnitude < 9)
                return;
            if (CustomMethods.HasLayer(1 << target.layer, GlobalSettings.enemyLayer))
            {
                // A direct shot is consumed for every enemy contact, before the bounce and
                // knock-down checks.
                pinballGameLogic.ConsumeDirectShoot(1);
                var normalBounce = target.gameObject.GetComponent<NormalBounceLogic>();
                if (normalBounce != null)
                {
                    if (ignoreNormalBounceBallHitModifier || normalBounce.CheckBallHitModifier(pinballCollider, pinballGameLogic.transform.position))
                    {
                        IFaintable faintable = target.GetComponent<IFaintable>();
                        if (faintable != null && !faintable.IsFallDown)
                        {
                            if (faintable.CanAffectPhysicalEffect)
                            {
                                var forceDirection = (target.transform.position - pinballPhysicLogic.LastestPastFrame);
                                forceDirection.y = 0;
                                forceDirection.Normalize();

                                // Force is applied only when the target is more than 10 units from
                                // the stage origin along z.
                                if (Mathf.Abs(target.transform.position.z - SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z) > 10)
                                    target.GetComponent<Rigidbody>().AddForce(forceDirection * hitForce, ForceMode.Acceleration);

                                var way = FallDownAnimWay.random;
                                // Compares the ball's earlier z with the target's: ball at z 3 and
                                // target at z 2 gives 1, which is over 0.5, so the target falls
                                // back; within 0.5 either way the direction is random.
                                var distance = pinballPhysicLogic.LastestPastFrame.z - target.transform.position.z;
                                if (distance > 0.5f)
                                    way = FallDownAnimWay.back;
                                else if (distance < -0.5f)
                                    way = FallDownAnimWay.front;

                                faintable.FallDown(faintDuration, false, true, way);
                                lastKnockDownZombieFrame = Time.frameCount;
                                currentRollingNum++;
                            }
                            else
                            {
                                // Targets that resist physical effects still use up one rolling
                                // hit, taking a two-second heavy hit recovery instead of falling.
                                currentRollingNum++;
                                faintable.EnterHitRecovery(2, HitDegree.heavy, HitAnimWay.longer, false);
                            }
                        }

                        IHealth health = target.GetComponent<IHealth>();
                        if (health != null)
                        {
                            pinballGameLogic.ApplyDamageToTarget(target);
                            if (health.IsDead)
                            {
                                // The kill bonus is added before the check below, so a killing
                                // blow that would reach the limit can extend the charge instead:
                                // with a limit of 3, a third hit that kills raises it to 4.
                                currentmaxRollingEnergy += extraRollingEnergyPerKill;
                            }
                            if (currentRollingNum >= currentmaxRollingEnergy)
                            {
                                ChangeMode(Mode.notCharged);
                            }
                        }
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_ballHit_prefab, target.transform.position, fx_ballHit_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                    }
                }
            }
        }
    }
    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        // Reacts only to this ball and only while uncharged, so further flipper touches do not
        // reset the count mid-charge.
        if (ball != null && ball.gameObject == pinballGameLogic.gameObject && mode != Mode.charged)
        {
            ChangeMode(Mode.charged);
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        // While charged this trigger path delivers hits, and the hit event is fired at the
        // midpoint between the ball and the other object.
        if (mode == Mode.charged && other.gameObject.HasLayer(hitLayer.value))
        {
            HitTarget(other.gameObject);
            pinballGameLogic.FireOnBallHitObjectEvent(other.gameObject, (transform.position + other.transform.position) / 2);
        }
    }
    #endregion
}

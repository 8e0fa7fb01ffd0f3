/*
 * Extends the knock-down ball so that while it is on the ground it gets larger radius and density
 * and multiplies the owner's Attack. These three modifiers are added each time the ball lands and
 * removed when the ball is retrieved or this component is disabled. From smashLevel upward, enemy
 * hits counted while grounded build up to smashThreshold. The ball then jumps: FixedUpdate drives
 * its upward speed and then adds extra gravity, and the next landing runs Smash on nearby enemies.
 * FixedUpdate also slows the ball when it rolls too far from the ship in z while moving toward
 * negative z.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_MegaBall : BallModifier_KnockDown
{

    public UnityEngine.AudioClip[] audio_impact;
    [Header("Mega Metal")]
    public float radiusMod = 3;
    public float densityMod = 3;
    public float baseAtkMod = 2;
    public float attackIncrement = .3f;
    public float zAxisSpeedDamp = .92f;
    public float xAxisSpeedDamp = 0.98f;
    public float furthestDistance = 7;


    public SkillGrowableValue_Int smashDamageMultiplier;
    [Header("Jump and smash")]
    public int smashLevel = 4;
    public GameObject fx_smash_explosion;
    public int smashThreshold = 15;
    public float smashRadius = 4;
    public float smashFaintDuration = 4;
    public float jumpVelocity = 3;
    public float jumpTime = .5f;
    public float dropForceMultiplier = 3;
    public float smashZombieForce = 1000000;

    private int hitCount;
    private bool isJumpingAndSmashing;
    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc; it holds at most 10 colliders, so a smash reports no
    /// more than ten enemies.
    /// </summary>
    private Collider[] smashHeap;
    private float jumpTimer;
    private Vector3 tempVelocity;
    private AttributeModifier radiusModifier;
    private AttributeModifier densityModifier;
    private AttributeModifier attackModifier;

    public AudioClip audio_jump, audio_jump2, audio_smash, audio_smash2;

    private float AttackMod
    {
        get
        {
            // Grows linearly with level; with the defaults, level 3 gives 2 + 0.3 × 2 = 2.6.
            return baseAtkMod + attackIncrement * (level - 1);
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
            // Changes the value on the existing modifier object, which is the same instance
            // attached to the owner's Attack on landing, instead of creating a new one.
            attackModifier.value = AttackMod;

        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Radius and density use the Equal algorithm with the configured values, while attack uses
        // LinearMultiplication with the level-based AttackMod.
        radiusModifier = new AttributeModifier(radiusMod, AttributeModifierAlgorithmType.Equal);
        densityModifier = new AttributeModifier(densityMod, AttributeModifierAlgorithmType.Equal);
        attackModifier = new AttributeModifier(AttackMod, AttributeModifierAlgorithmType.LinearMultiplication);
        smashHeap = new Collider[10];
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;

        if (pinballPhysicLogic != null)
        {
            pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);

            if (owner != null)
            {
                owner.GetAttribute(AttributeName.Attack).RemoveModifier(attackModifier);
            }
        }

        // Clears the jump state so a re-enabled ball does not resume a half-finished jump and
        // smash on its next landing.
        isJumpingAndSmashing = false;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        if (target.HasLayer(GlobalSettings.enemyLayer))
        {
            playAudio(audio_impact);

            // Hits count only while the ball is grounded and not already jumping, so airborne hits
            // never add to the count. hitCount is reset only when the threshold is reached.
            if (level >= smashLevel
                && !isJumpingAndSmashing
                && pinballPhysicLogic.IsOnGround)
            {
                hitCount++;

                if (hitCount >= smashThreshold)
                {
                    hitCount = 0;
                    Jump();
                }
            }
        }
    }

    private void Jump()
    {
        playAudio(audio_jump);
        playAudio(audio_jump2);

        isJumpingAndSmashing = true;
        jumpTimer = jumpTime;

        // Zeroing the velocity removes horizontal motion, so the jump rises straight up;
        // FixedUpdate then supplies the vertical speed.
        pinballPhysicLogic.LeaveGround();
        pinballPhysicLogic.MyRigidBody.velocity = Vector3.zero;
    }

    private void Smash()
    {
        playAudio(audio_smash);
        playAudio(audio_smash2);

        // Cleared before the damage loop, so the next landing does not smash again unless a new
        // jump starts.
        isJumpingAndSmashing = false;
        int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, smashRadius, smashHeap, GlobalSettings.enemyLayer);

        CalculatedDamageData smashDamageData = CalculatedDamageData.One;
        // Damage is the level's multiplier times BaseAttack, truncated to int; a multiplier of 3
        // with BaseAttack 25 gives 75.
        smashDamageData.damage = (int)(smashDamageMultiplier.finalValue(level) * owner.GetAttribute(AttributeName.BaseAttack).CurrentValue);

        // affect all the monster nearby
        for (int i = 0; i < colliderCount; i++)
        {
            var hitTarget = smashHeap[i].gameObject;

            bool blowedZombie = false;
            // Execute calls every IFaintable handler on the object, so when there are several, the
            // last handler's return value decides blowedZombie.
            ExecuteEvents.Execute<IFaintable>(hitTarget, null, (x, y) =>
            {
                blowedZombie = x.BlowIntoAir(smashFaintDuration, true);
            });

            if (blowedZombie)
            {
                var rigidbody = hitTarget.GetComponent<Rigidbody>();
                // The upward force varies randomly between 1.0 and 1.3 times smashZombieForce.
                rigidbody.AddForce(Vector3.up * smashZombieForce * Random.Range(1.0f, 1.3f));
            }

            ExecuteEvents.Execute<IOnAppyDamage>(hitTarget, null, (x, y) => x.OnApplyDamage(smashDamageData));

        }


        // shake screen
        SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious(0.6f, 2.0f, 120, 0);

        // burn decal
        Vector3 burnDecalPos = transform.position;
        // The effect spawns at the ball's x and z but at a fixed height of 0.01, however high the
        // ball is.
        burnDecalPos.y = 0.01f;
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_smash_explosion, burnDecalPos, fx_smash_explosion.transform.rotation);
    }

    private void FixedUpdate()
    {

        if (pinballPhysicLogic != null)
        {
            if (pinballPhysicLogic.IsOnGround)
            {
                // 超出画面左右边界一定程度时，急速慢下来
                float distance;

                Vector3 ballPos = pinballPhysicLogic.transform.position;

                distance = Mathf.Abs(ballPos.z - SingleInstance<BattleController>.Instance.Ship.transform.position.z);

                if (distance > furthestDistance)
                {
                    // Damping applies only while moving toward negative z, and it compounds every
                    // physics step; with 0.92, z speed falls to about 0.43 of its value after 10
                    // steps.
                    if (pinballPhysicLogic.MyRigidBody.velocity.z < 0)
                    {
                        tempVelocity = pinballPhysicLogic.MyRigidBody.velocity;
                        tempVelocity.z *= zAxisSpeedDamp;
                        tempVelocity.x *= xAxisSpeedDamp;
                        pinballPhysicLogic.MyRigidBody.velocity = tempVelocity;
                    }
                }
            }

            if (isJumpingAndSmashing)
            {
                Vector3 velocity = pinballPhysicLogic.MyRigidBody.velocity;

                if (jumpTimer > 0)
                {
                    // The rising speed falls from jumpVelocity toward 0 as the timer runs down;
                    // with defaults it is 3 at the start and 1.5 halfway through jumpTime.
                    velocity.y = Mathf.Lerp(0, jumpVelocity, jumpTimer / jumpTime);
                    pinballPhysicLogic.MyRigidBody.velocity = velocity;
                    jumpTimer -= Time.fixedDeltaTime;
                }
                else
                {
                    // Once the rise ends, gravity × dropForceMultiplier is added as acceleration
                    // each step until the ball lands and Smash clears the flag.
                    pinballPhysicLogic.MyRigidBody.AddForce(Physics.gravity * dropForceMultiplier, ForceMode.Acceleration);
                }
            }
        }
    }


    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        // While paused a landing is ignored completely: no smash and no modifiers are added.
        if (isPaused)
            return;

        // The landing event is static and fires for every ball, so only this ball's own landing is
        // handled.
        if (pinball == pinballPhysicLogic)
        {
            if (isJumpingAndSmashing)
            {
                Smash();
            }

            pinball.RadiusAttribute.AddModifier(radiusModifier);
            pinball.DensityAttribute.AddModifier(densityModifier);
            // Pushes the changed radius and density attribute values into the ball's physics.
            pinballPhysicLogic.ApplyBallPhysicalAttributes();

            if (owner != null)
            {
                owner.GetAttribute(AttributeName.Attack).AddModifier(attackModifier);
            }
        }
    }

    private void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinballGame)
    {
        if (pinballGame == pinballGameLogic)
        {
            // Retrieval cancels a pending jump so it cannot smash later.
            isJumpingAndSmashing = false;

            if (pinballPhysicLogic != null)
            {
                pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
                pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
                if (owner != null)
                {
                    owner.GetAttribute(AttributeName.Attack).RemoveModifier(attackModifier);
                }
            }
        }
    }
}

/*
 * When a grounded original ball hits its own twin clone hard enough, spawns an extra clone pinball
 * and records it, up to a set number. The constructor loads the shared spawn sound, reads the
 * clone cap and the speed threshold, and sizes the slot array to the cap. HitTarget counts live
 * slots, checks the ball layer, timing, ground contact, field direction and speed, then spawns
 * through the pinball pool and fills the first empty slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Twins_CloneBall : TalentBallMod_Twins
{
    private AttributeModifier ballRadiusModifier;
    private GameObject[] clones;
    public int maxAdditionalCloneBallNum = 2;
    public float collisionVelocityThreshold = 10;

    private int validCloneAmount;
    /// <summary>
    /// The clip is static and loaded only while it is still null, so all instances share one clip.
    /// </summary>
    public static AudioClip sfx_cloneBallCreate;

    // Clone ball's attribute
    private float cloneBallRadiusMultiplier = 1;
    private float cloneBallDamageMultiplier = 0.7f;

    // Use for limiting rigidbody contact frequency
    private float collisionInterval = 0.5f;
    /// <summary>
    /// It starts far in the past so the first qualifying collision is not held back; it updates
    /// only when a clone spawns, so the 0.5 s gap is measured from the last spawn.
    /// </summary>
    private float lastCollisionTime = -99;

    public TalentBallMod_Twins_CloneBall(Talent.SerializedData _data)
    {
        data = _data;

        if (sfx_cloneBallCreate == null)
        {
            sfx_cloneBallCreate = Resources.Load<AudioClip>("Audio/sfx_cloneBallCreate");
        }

        if (!int.TryParse(data.param_1, out maxAdditionalCloneBallNum))
        {
            maxAdditionalCloneBallNum = 2;
        }

        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out collisionVelocityThreshold))
        {
            collisionVelocityThreshold = 10;
        }

        ballRadiusModifier = new AttributeModifier(cloneBallRadiusMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        // The cap from param_1 sets the array length, so there are never more slots than
        // maxAdditionalCloneBallNum.
        clones = new GameObject[maxAdditionalCloneBallNum];
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription(), maxAdditionalCloneBallNum);
    }

    public override void HitTarget(BallModifier_Twin ballMod, GameObject target)
    {
        base.HitTarget(ballMod, target);

        // If hit ball
        if (CustomMethods.HasLayer(1 << target.layer, GlobalSettings.ballLayer) && Time.time - lastCollisionTime > collisionInterval && ballMod.MyBallPhysic.IsOnGround)
        {
            validCloneAmount = 0;
            // Check if having enough clones
            for (int i = 0; i < clones.Length; i++)
            {
                // Destroyed Unity objects compare equal to null, so their slots count as free
                // again.
                if (clones[i] != null) { validCloneAmount++; }
            }
            if (validCloneAmount >= maxAdditionalCloneBallNum) { return; }   // Already have enough clones

            if (!ballMod.MyBall.IsClone && (ballMod.CloneBall == target))
            {
                // Spawning needs the current stage to lie more than 5 units ahead of the ball
                // along z.
                Vector3 enemyFieldDir = (SingleInstance<BattleController>.Instance.CurrentStage.transform.position - ballMod.MyBall.transform.position);
                if (enemyFieldDir.z > 5)
                {
                    Rigidbody cloneBallRb = ballMod.CloneBall.GetComponent<Rigidbody>();

                    float cloneBallVelSqrMag = cloneBallRb.velocity.sqrMagnitude;
                    float pinballVelSqrMag = ballMod.MyBallPhysic.MyRigidBody.velocity.sqrMagnitude;

                    // Squared speeds avoid a square root: threshold 10 compares against 100, so a
                    // ball at speed 11 (121) passes.
                    float collisionVelocitySqrThreshold = collisionVelocityThreshold * collisionVelocityThreshold;

                    // It is enough for either ball to be fast.
                    if (cloneBallVelSqrMag > collisionVelocitySqrThreshold || pinballVelSqrMag > collisionVelocitySqrThreshold)
                    {
                        lastCollisionTime = Time.time;
                        // Spawn one 
                        SpawnPinballParam param = new SpawnPinballParam
                        {
                            name = "twins_illusion",
                            position = ballMod.MyBall.transform.position,
                            isClone = true,
                            owner = ballMod.GetOwner()
                        };

                        PinballGameLogic resultPinball = Singleton<PinballPool>.Instance.Spawn(param).GetComponent<PinballGameLogic>();
                        PinballPhysicalLogic cloneBallPhysic = resultPinball.GetComponent<PinballPhysicalLogic>();
                        cloneBallPhysic.AdjustVerticalPositionOnGround();
                        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_cloneBallCreate);

                        // A free slot always exists here, because the count check above found
                        // fewer live clones than slots.
                        for (int i = 0; i < clones.Length; i++)
                        {
                            if (clones[i] == null)
                            {
                                clones[i] = resultPinball.gameObject;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}

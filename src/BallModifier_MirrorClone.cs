/*
 * Builds a clone ball that is a kinematic trigger, placed at the mirror image of the main ball
 * across a z line at stage z minus centerDistance and moved there every physics step. On the
 * clone, Awake hides its ball visuals and shows the shield. On the main ball, FixedUpdate shows
 * the shield while the clone is active, and otherwise restores the doll visual and hides the
 * shield. The clone's damage is scaled by a level-based multiplier, and the clone's hits spawn a
 * hit effect.
 */
using UnityEngine;

public class BallModifier_MirrorClone : BallModifier_Clone
{
    [Header("Mirror")]
    public GameObject fx_hit;
    public GameObject mainBall;
    public float baseCenterDistance = 22;
    public float centerDistanceReduction = -1;
    public float minDistance = 6;

    public float drone_baseDamageMultiplier = 0.3f;
    public float drone_damageIncrement = 0.1f;

    #region Properties
    public float centerDistance
    {
        // The reduction is negative, so the mirror line moves toward the stage as level rises:
        // level 1 gives 22 and level 5 gives 18.
        get { return baseCenterDistance + (level - 1) * centerDistanceReduction; }
    }
    private float DroneDamageMultiplier
    {
        // Level 1 gives 0.3 and level 4 gives 0.6 of normal damage for the clone.
        get { return drone_baseDamageMultiplier + (level - 1) * drone_damageIncrement; }
    }
    #endregion

    #region Initialization

    protected override void Awake()
    {
        base.Awake();
        if (pinballGameLogic.IsClone)
        {
            if (ball_main != null)
            {
                ball_main.gameObject.SetActive(false);
            }
            if (ball_doll != null)
            {
                ball_doll.gameObject.SetActive(false);
            }
            fx_lightingShield_instance.SetActive(true);
        }
    }

    #endregion

    private void FixedUpdate()
    {
        if (pinballGameLogic != null)
        {
            if (pinballGameLogic.IsClone)
            {
                if (mainBall != null)
                {
                    pinballGameLogic.transform.position = GetMirrorPosition(mainBall.transform.position);
                }
            }
            else if (cloneBall != null && cloneBall.activeSelf)
            {
                fx_lightingShield_instance.SetActive(true);
            }
            else
            {
                // 恢复原球
                if (ball_doll != null && !ball_doll.gameObject.activeInHierarchy)
                {
                    ball_doll.gameObject.SetActive(true);
                }
                fx_lightingShield_instance.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 与原球关于z中线对称的位置.
    /// </summary>
    /// <returns>The mirror position.</returns>
    /// <param name="pos">Position.</param>
    private Vector3 GetMirrorPosition(Vector3 pos)
    {
        Vector3 newPos = pos;
        float z = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - centerDistance;
        float mZ = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - minDistance;
        // Reflects z across the line and keeps x and y. With stage z 0 and centerDistance 22 the
        // line is at −22, so a ball at −30 maps to −14. A ball at −40 maps to −4, which exceeds mZ
        // = −6 and is clamped to −6.
        newPos.z = z - (pos.z - z);
        if (newPos.z > mZ)
        {
            newPos.z = mZ;
        }
        return newPos;
    }

    protected override void CreateClone()
    {
        base.CreateClone();
        if (cloneBall != null)
        {
            cloneBall.transform.position = GetMirrorPosition(pinballGameLogic.transform.position);
            // Gives the clone's own component the main ball to follow in its FixedUpdate.
            cloneBall.GetComponentInChildren<BallModifier_MirrorClone>().mainBall = pinballGameLogic.gameObject;
            cloneBallGameLogic.DamageMultiplier = DroneDamageMultiplier;
            PinballPhysicalLogic cloneBallPhysical = cloneBall.GetComponent<PinballPhysicalLogic>();
            if (cloneBallPhysical != null)
            {
                // The clone is a trigger with physics logic off and a kinematic body, so only the
                // position set each step moves it.
                cloneBallPhysical.GetComponent<Collider>().isTrigger = true;
                cloneBallPhysical.enabled = false;
                cloneBallPhysical.MyRigidBody.isKinematic = true;
                cloneBallPhysical.MyRigidBody.useGravity = false;
            }
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        // Only the clone spawns the hit effect, one unit above the target.
        if (target.HasLayer(hitLayer.value) && pinballGameLogic.IsClone)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, target.transform.position + Vector3.up);
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Put on the owner's bounce logic while a shield is equipped: a ball hitting the owner within
/// ignoredBallHitAngle degrees of its front hits the shield instead (the owner ignores the hit),
/// while a hit from further round reaches the owner. The events tell which happened.
/// </summary>
public class ShieldBallHitModifer : BallHitModifier
{
    public static event Action<GameObject> OnShieldBlock;
    public static event Action<GameObject> OnShieldNotBlock;

    public float ignoredBallHitAngle = 90f;
    public GameObject shield;
    public GameObject owner;

    public override bool ModifyBallHitEffect(GameObject hitObject, GameObject ball, Vector3 ballHitPosition)
    {
        Transform ownerTransform = owner != null ? owner.transform : hitObject.transform;
        Vector3 toBall = ball.transform.position - ownerTransform.position;
        toBall.y = 0;
        Vector3 forward = ownerTransform.forward;
        forward.y = 0;
        if (Vector3.Angle(forward, toBall) < ignoredBallHitAngle)
        {
            if (shield != null)
            {
                Collider ballCollider = ball.GetComponent<Collider>();
                ExecuteEvents.Execute<IBallHit>(shield, null, (x, y) => x.OnBallHit(ballCollider, ballHitPosition));
            }
            if (OnShieldBlock != null)
                OnShieldBlock(hitObject);
            return true;
        }
        if (OnShieldNotBlock != null)
            OnShieldNotBlock(hitObject);
        return false;
    }
}

/*
 * Bounces the ball as the base class does, then moves a shield particle to the hit point and plays
 * it.
 */
using UnityEngine;

public class ProtectMaskBounceLogic : NormalBounceLogic
{
    public ParticleSystem shieldParticle;

    public override void OnBallHit(Collider ball, Vector3 position)
    {
        base.OnBallHit(ball, position);
        shieldParticle.transform.position = position;
        shieldParticle.Play();
    }
}

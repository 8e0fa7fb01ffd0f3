/*
 * Slow ooze patch that caps the touching ball's speed every physics step. The cap depends on
 * direction: the angle from −z is mapped linearly from ballVelocityMinUp to ballVelocityMinDown.
 * Any explosion deactivates it.
 */
using UnityEngine;

public class GroundSurfaceOozeSlow : GroundSurfaceObject
{
    public float ballVelocityMinDown = 12f;
    public float ballVelocityMinUp = 20f;

    protected override void Awake()
    {
        base.Awake();

        surfaceID = "oozeSlow";
    }

    void FixedUpdate()
    {
        if (ballInTouch != null)
        {
            // Unity sends no trigger exit for a deactivated object, so the exit runs here to
            // release the ball.
            if (ballInTouch.gameObject != null && !ballInTouch.gameObject.activeSelf)
            {
                var col = ballInTouch.GetComponent<Collider>();
                if (col != null)
                {
                    OnTriggerExit(col);
                }
                ballInTouch = null;
                return;
            }

            Rigidbody ball = ballInTouch.MyRigidBody;
            // A speed at or above the direction's value is set to exactly that value; slower balls
            // are left alone.
            if (!IsBallVelocityLowerThanMinThreshold(ball))
            {
                float minVelocity = GetMinVelocity(ball.velocity);
                ball.velocity = ball.velocity.normalized * minVelocity;
            }
        }
    }

    private float GetMinVelocity(Vector3 ballVel)
    {
        // An angle of 0 (moving toward −z) gives ballVelocityMinUp and 180 gives
        // ballVelocityMinDown; at 90° the defaults give 16.
        float ang = Vector3.Angle(Vector3.back, ballVel);
        float percent = ang / 180f;
        return Mathf.Lerp(ballVelocityMinUp, ballVelocityMinDown, percent);
    }

    private bool IsBallVelocityLowerThanMinThreshold(Rigidbody ball)
    {
        float minVelocity = GetMinVelocity(ball.velocity);
        return ball.velocity.sqrMagnitude < minVelocity * minVelocity;
    }

    public override void OnAffectedByExplosion(GameObject explosion)
    {
        SetActive(false);
    }
    public override void OnAffectedByExplosion(ElementType elementType)
    {
        SetActive(false);
    }
}

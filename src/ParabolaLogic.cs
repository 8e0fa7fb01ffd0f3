/*
 * Shows a shot preview as a particle arc and moves an aim marker to where the particles first hit
 * something; the object hides itself at Start.
 */
using UnityEngine;

public class ParabolaLogic : MonoBehaviour {
    public float overallMultiplier;
    public float fixedTimeStep;

    public GameObject aimEffect;
    private ParticleSystem fx;

    ParticleCollisionEvent[] collisionEvents = null;

    void Awake() {
        fx = GetComponent<ParticleSystem>();
        collisionEvents = new ParticleCollisionEvent[16];
    }

    // Use this for initialization
    void Start() {
        gameObject.SetActive(false);
    }

    void OnParticleCollision(GameObject other) {
        int collisionSize = fx.GetSafeCollisionEventSize();

        if (collisionEvents.Length < collisionSize) {
            collisionEvents = new ParticleCollisionEvent[collisionSize];
        }

        // The buffer grows to fit the reported size. Only the first event's point is used for the
        // marker, raised 0.1 above the hit.
        fx.GetCollisionEvents(other, collisionEvents);
        Vector3 aimLocation = collisionEvents[0].intersection;

        // set the position of aim effect
        aimLocation.y += 0.1f;
        aimEffect.transform.position = aimLocation;
        aimEffect.SetActive(true);
    }

    public void UpdateParabola(PinballPhysicalLogic pinballPhysic, float shootForce, float gravity) {
        if (fx != null) {
            // Launch speed is force over mass times the step, capped at the ball's current
            // maximum: 500 / 1 * 0.02 = 10, which is then scaled by overallMultiplier.
            fx.startSpeed = (shootForce / pinballPhysic.MyRigidBody.mass) * fixedTimeStep >
                            pinballPhysic.currentMaxSpeed
                                ? pinballPhysic.currentMaxSpeed
                                : (shootForce / pinballPhysic.MyRigidBody.mass) * fixedTimeStep;

            fx.startSpeed = fx.startSpeed * overallMultiplier;

            // This is the ball's extra gravity as a fraction of world gravity, so equal values
            // give 2. Scaling gravity by the square of the speed factor keeps the arc's shape, and
            // the 1.1 bends it slightly more.
            float gravityModifier = 1f + (pinballPhysic.YAxisGravity.y / Physics.gravity.y);
            fx.gravityModifier = gravityModifier;
            fx.gravityModifier = fx.gravityModifier * overallMultiplier * overallMultiplier * 1.1f;
        }
    }

}

using UnityEngine;

/// <summary>
/// A zone behind the flippers that, while active, sends a ball falling into it back up the field (-z)
/// and tells onSaveBallZoneHitBall.
/// </summary>
public class SaveBallZone : MonoBehaviour
{
    public System.Action onSaveBallZoneHitBall;
    public float bounceSpeed = 30f;

    void OnTriggerEnter(Collider other)
    {
        if (!CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer))
            return;
        Rigidbody body = other.attachedRigidbody;
        if (body != null)
            body.velocity = Vector3.back * bounceSpeed;
        if (onSaveBallZoneHitBall != null)
            onSaveBallZoneHitBall();
    }
}

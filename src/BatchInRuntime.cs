using UnityEngine;

/// <summary>
/// A group of stage meshes fixed in place once the stage is set up: their bodies stop moving.
/// </summary>
public class BatchInRuntime : MonoBehaviour
{
    public bool batched;

    public void Batch()
    {
        foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>(true))
        {
            body.isKinematic = true;
        }
        batched = true;
    }
}

using UnityEngine;

/// <summary>
/// Turns its object to face the main camera, and keeps it within maxDistanceToCamera of it.
/// </summary>
public class AlwaysLookAtCamera : MonoBehaviour
{
    public float maxDistanceToCamera = 30f;

    private void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        Vector3 toObject = transform.position - cam.transform.position;
        if (toObject.magnitude > maxDistanceToCamera)
        {
            transform.position = cam.transform.position + toObject.normalized * maxDistanceToCamera;
        }
        transform.rotation = cam.transform.rotation;
    }
}

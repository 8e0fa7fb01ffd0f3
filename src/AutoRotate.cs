using UnityEngine;

/// <summary>
/// Spins its object about its up axis, rotateSpeed degrees a second.
/// </summary>
public class AutoRotate : MonoBehaviour
{
    public float rotateSpeed = 90f;

    private void Update()
    {
        transform.Rotate(0f, rotateSpeed * Time.deltaTime, 0f);
    }
}

using UnityEngine;

/// <summary>
/// Shakes its camera's field of view while InShake, for duration seconds: it swings by
/// offsetScale degrees, frequency times a second, the swing multiplied by dampMultiplier at
/// each swing. In fix mode it swings around the view it had when the shake began.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraShakeFov : MonoBehaviour
{
    public enum Mode
    {
        fix
    }

    public Mode mode;
    public bool InShake;
    public float duration = 0.5f;
    public float frequency = 10f;
    public float offsetScale = 5f;
    public float dampMultiplier = 0.9f;

    private Camera cam;
    private bool shaking;
    private float elapsed;
    private float baseFov;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        if (!InShake)
        {
            return;
        }
        if (!shaking)
        {
            shaking = true;
            elapsed = 0f;
            baseFov = cam.fieldOfView;
        }
        elapsed += Time.unscaledDeltaTime;
        if (elapsed >= duration)
        {
            cam.fieldOfView = baseFov;
            shaking = false;
            InShake = false;
            return;
        }
        float swings = elapsed * frequency;
        cam.fieldOfView = baseFov + Mathf.Sin(swings * 2f * Mathf.PI) * offsetScale * Mathf.Pow(dampMultiplier, swings);
    }
}

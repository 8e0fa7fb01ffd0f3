using UnityEngine;

/// <summary>
/// Shakes its camera around its resting place while ifShake is set, for duration seconds, by up
/// to offsetScale, frequency times a second. damperMode 0 fades the shake out over its duration;
/// any other keeps it full to the end.
/// </summary>
public class CameraShakeLanvirel : MonoBehaviour
{
    public bool ifShake;
    public int damperMode;
    public float frequency = 30f;
    public float duration = 1f;
    public float offsetScale = 0.5f;
    public bool unscaleTime;

    private bool shaking;
    private float elapsed;
    private Vector3 restPosition;

    public void invokeShake(float shakeDuration)
    {
        duration = shakeDuration;
        ifShake = true;
    }

    public void stopShake()
    {
        if (shaking)
        {
            transform.localPosition = restPosition;
        }
        shaking = false;
        ifShake = false;
    }

    void LateUpdate()
    {
        if (!ifShake)
        {
            return;
        }
        if (!shaking)
        {
            shaking = true;
            elapsed = 0f;
            restPosition = transform.localPosition;
        }
        elapsed += unscaleTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (elapsed >= duration)
        {
            stopShake();
            return;
        }
        float strength = offsetScale * (damperMode == 0 ? 1f - elapsed / duration : 1f);
        float phase = elapsed * frequency * 2f * Mathf.PI;
        transform.localPosition = restPosition + new Vector3(Mathf.Sin(phase), Mathf.Cos(phase * 1.3f), 0f) * strength;
    }
}

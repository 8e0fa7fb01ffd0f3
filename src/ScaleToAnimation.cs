/*
 * Scales the object's local scale from its value at ScaleTo toward a target over a set time. Each
 * Update step adds the frame time and clamps elapsed over duration to 0..1. It then eases that
 * fraction and lerps, and stops after the step that reaches 1.
 */
using UnityEngine;

/// <summary>
/// Scales its object to a local scale over a time. A new scaling replaces the one in progress.
/// </summary>
public class ScaleToAnimation : MonoBehaviour
{
    public bool ignoreTimeScale;

    private bool scaling;
    private Vector3 start;
    private Vector3 target;
    private float duration;
    private float elapsed;
    private EaseType ease;

    public void ScaleTo(Vector3 scale, float time, EaseType easeType = EaseType.none)
    {
        start = transform.localScale;
        target = scale;
        duration = Mathf.Max(0f, time);
        elapsed = 0f;
        ease = easeType;
        scaling = true;
        // A zero or negative time applies the final fraction at once.
        if (duration == 0f)
        {
            Step(0f);
        }
    }

    private void Update()
    {
        if (scaling)
        {
            Step(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    private void Step(float dt)
    {
        elapsed += dt;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        transform.localScale = Vector3.Lerp(start, target, MoveToAnimation.Evaluate(ease, t));
        scaling = t < 1f;
    }
}

/*
 * Turns its object from the rotation it has when RotateTo is called to a target, over a set time.
 * While rotating is set, Update calls Step with scaled or unscaled frame time. Step clamps elapsed
 * over duration to 0..1, eases it through MoveToAnimation.Evaluate, and slerps into a local or
 * world rotation. Rotating clears after the step that reaches 1. Reset stops the turn where it is.
 */
using UnityEngine;

/// <summary>
/// Turns its object to a rotation over a time. A new turn replaces the one in progress.
/// </summary>
public class RotateAnimation : MonoBehaviour
{
    public bool ignoreTimeScale;

    private bool rotating;
    private bool local;
    private Quaternion start;
    private Quaternion target;
    private float duration;
    private float elapsed;
    private EaseType ease;

    public void RotateTo(Quaternion rotation, float time, EaseType easeType = EaseType.none, bool isLocal = false)
    {
        local = isLocal;
        start = local ? transform.localRotation : transform.rotation;
        target = rotation;
        duration = Mathf.Max(0f, time);
        elapsed = 0f;
        ease = easeType;
        rotating = true;
        // With zero time, Step runs now with t set to 1, so the turn ends in this call.
        if (duration == 0f)
        {
            Step(0f);
        }
    }

    /// <summary>
    /// Stops the turn where it is.
    /// </summary>
    public void Reset()
    {
        rotating = false;
    }

    private void Update()
    {
        if (rotating)
        {
            Step(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    private void Step(float dt)
    {
        elapsed += dt;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        Quaternion rotation = Quaternion.Slerp(start, target, MoveToAnimation.Evaluate(ease, t));
        if (local)
        {
            transform.localRotation = rotation;
        }
        else
        {
            transform.rotation = rotation;
        }
        rotating = t < 1f;
    }
}

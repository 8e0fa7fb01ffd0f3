using System;
using UnityEngine;

/// <summary>
/// Moves its object to a point over a time, straight or along an arc, then calls back with the
/// object. A new move replaces the one in progress.
/// </summary>
public class MoveToAnimation : MonoBehaviour
{
    public bool ignoreTimeScale;

    private bool moving;
    private Vector3 start;
    private Vector3 target;
    private Vector3 arc;
    private float duration;
    private float elapsed;
    private EaseType ease;
    private Action<GameObject> onFinished;

    public void MoveTo(Vector3 destination, float time, EaseType easeType = EaseType.none, Action<GameObject> onStart = null, Action<GameObject> onFinish = null)
    {
        MoveToAlongCurve(destination, 0f, Vector3.up, time, easeType, onStart, onFinish);
    }

    /// <summary>
    /// The path rises height along up at its middle.
    /// </summary>
    public void MoveToAlongCurve(Vector3 destination, float height, Vector3 up, float time, EaseType easeType = EaseType.none, Action<GameObject> onStart = null, Action<GameObject> onFinish = null)
    {
        start = transform.position;
        target = destination;
        arc = up.normalized * height;
        duration = Mathf.Max(0f, time);
        elapsed = 0f;
        ease = easeType;
        onFinished = onFinish;
        moving = true;
        if (onStart != null)
        {
            onStart(gameObject);
        }
        if (duration == 0f)
        {
            Step(0f);
        }
    }

    /// <summary>
    /// Stops the move where it is, without calling back.
    /// </summary>
    public void Reset()
    {
        moving = false;
        onFinished = null;
    }

    private void Update()
    {
        if (moving)
        {
            Step(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    private void Step(float dt)
    {
        elapsed += dt;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        float e = Evaluate(ease, t);
        transform.position = Vector3.Lerp(start, target, e) + arc * (4f * e * (1f - e));
        if (t >= 1f)
        {
            moving = false;
            Action<GameObject> callback = onFinished;
            onFinished = null;
            if (callback != null)
            {
                callback(gameObject);
            }
        }
    }

    /// <summary>
    /// The eased fraction of the way at time fraction t (both 0 to 1).
    /// </summary>
    public static float Evaluate(EaseType easeType, float t)
    {
        switch (easeType)
        {
            case EaseType.easeOutQuad:
                return t * (2f - t);
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case EaseType.easeInOutExpo:
                if (t <= 0f || t >= 1f)
                {
                    return t;
                }
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            default:
                return t;
        }
    }
}

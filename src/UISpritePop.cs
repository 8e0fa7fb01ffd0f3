using UnityEngine;

/// <summary>
/// Pop makes its object swell to popScale and shrink back to its own size over duration
/// seconds of real time.
/// </summary>
public class UISpritePop : MonoBehaviour
{
    public float popScale = 1.2f;
    public float duration = 0.25f;

    private Vector3 restScale;
    private float elapsed = -1f;

    public void Pop()
    {
        if (elapsed < 0f)
        {
            restScale = transform.localScale;
        }
        elapsed = 0f;
    }

    void Update()
    {
        if (elapsed < 0f)
        {
            return;
        }
        elapsed += Time.unscaledDeltaTime;
        if (elapsed >= duration)
        {
            transform.localScale = restScale;
            elapsed = -1f;
            return;
        }
        // Up to popScale at half time, then back.
        float t = 1f - Mathf.Abs(elapsed / duration * 2f - 1f);
        transform.localScale = restScale * Mathf.Lerp(1f, popScale, t);
    }
}

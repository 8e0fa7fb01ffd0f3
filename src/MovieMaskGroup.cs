using System.Collections;
using UnityEngine;

/// <summary>
/// The black movie bars of a cinematic; FadeOutAndDestroy fades them out over fadeDuration real
/// seconds and removes them.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class MovieMaskGroup : MonoBehaviour
{
    public float fadeDuration = 0.5f;

    public void FadeOutAndDestroy()
    {
        StartCoroutine(FadeOutCoroutine());
    }

    IEnumerator FadeOutCoroutine()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        for (float t = 0f; t < fadeDuration; t += Time.unscaledDeltaTime)
        {
            group.alpha = 1f - t / fadeDuration;
            yield return null;
        }
        Destroy(gameObject);
    }
}

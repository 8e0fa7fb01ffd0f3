using System.Collections;
using UnityEngine;

/// <summary>
/// Freezes the game for a moment (a hit stop), then gives back the time scale it had.
/// </summary>
public class ShortPause : MonoBehaviour
{
    public void OnShortPause(float sTime)
    {
        StartCoroutine(PauseCoroutine(sTime));
    }

    IEnumerator PauseCoroutine(float sTime)
    {
        float timeScale = Time.timeScale;
        Time.timeScale = 0f;
        yield return new WaitForSecondsRealtime(sTime);
        Time.timeScale = timeScale;
    }
}

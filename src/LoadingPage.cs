using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The progress bar shown while a battle loads: the bar moves toward the progress reached.
/// </summary>
public class LoadingPage : MonoBehaviour
{
    public Image progressBar;
    public float fillSpeed = 1f;

    public float Progress { get; private set; }

    public void AddProgress(float amount)
    {
        UpdateProgress(Progress + amount);
    }

    public void UpdateProgress(float progress)
    {
        Progress = Mathf.Clamp01(progress);
    }

    /// <summary>
    /// The bar jumps to the progress reached.
    /// </summary>
    public void UpdateInstantly()
    {
        if (progressBar != null)
        {
            progressBar.fillAmount = Progress;
        }
    }

    private void Update()
    {
        if (progressBar != null)
        {
            progressBar.fillAmount = Mathf.MoveTowards(progressBar.fillAmount, Progress, fillSpeed * Time.unscaledDeltaTime);
        }
    }
}

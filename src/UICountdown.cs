using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown in whole seconds of game time; it removes itself at zero.
/// </summary>
public class UICountdown : MonoBehaviour
{
    public Text text;

    private float timeLeft = -1f;

    public void StartCountDown(float duration)
    {
        timeLeft = duration;
        text.text = Mathf.CeilToInt(duration).ToString();
    }

    void Update()
    {
        if (timeLeft < 0f)
        {
            return;
        }
        timeLeft -= Time.deltaTime;
        text.text = Mathf.CeilToInt(Mathf.Max(0f, timeLeft)).ToString();
        if (timeLeft <= 0f)
        {
            Destroy(gameObject);
        }
    }
}

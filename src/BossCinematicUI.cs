using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boss's name shown over its entrance cinematic: ShowBossName shows it for a while (real
/// time), HideBossName removes it at once.
/// </summary>
public class BossCinematicUI : MonoBehaviour
{
    public Text bossName;

    private float timeLeft = -1f;

    public void ShowBossName(string content, float duration)
    {
        bossName.text = content;
        timeLeft = duration;
    }

    public void HideBossName()
    {
        Destroy(gameObject);
    }

    void Update()
    {
        if (timeLeft < 0f)
        {
            return;
        }
        timeLeft -= Time.unscaledDeltaTime;
        if (timeLeft < 0f)
        {
            HideBossName();
        }
    }
}

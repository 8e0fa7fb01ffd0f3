using UnityEngine;

/// <summary>
/// Slows the game for a while. A trigger starts the slow motion of slowTimeType: Instant drops
/// to slowTimeValueMin at once; OctagonAdjust eases down over slowTime1 and back up over
/// slowTime2. It lasts slowTimeLength real seconds. The time scale is baseTimeScaleMultiplier
/// times the slow factor, additionTimeScaleMultiplier (1 when not slowed); it is written only
/// when it changes, so pauses set elsewhere stay.
/// </summary>
public class SlowMotion : MonoBehaviour
{
    public enum SlowTimeType
    {
        OctagonAdjust,
        Instant
    }

    public SlowTimeType slowTimeType;
    public bool slowTimeTrigger;
    public float slowTimeLength = 1f;
    public float slowTimeValueMin = 0.1f;
    public float slowTime1 = 0.1f;
    public float slowTime2 = 0.1f;
    public float baseTimeScaleMultiplier = 1f;
    public float additionTimeScaleMultiplier = 1f;

    private bool inSlowMotion;
    private float elapsed;
    private float appliedTimeScale = 1f;

    public void Reset()
    {
        slowTimeTrigger = false;
        inSlowMotion = false;
        additionTimeScaleMultiplier = 1f;
        Apply();
    }

    void Update()
    {
        if (slowTimeTrigger)
        {
            slowTimeTrigger = false;
            inSlowMotion = true;
            elapsed = 0f;
        }
        if (inSlowMotion)
        {
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= slowTimeLength)
            {
                inSlowMotion = false;
                additionTimeScaleMultiplier = 1f;
            }
            else if (slowTimeType == SlowTimeType.Instant)
            {
                additionTimeScaleMultiplier = slowTimeValueMin;
            }
            else
            {
                // Down over slowTime1, held, back up over the last slowTime2 seconds.
                float down = slowTime1 > 0f ? Mathf.Clamp01(elapsed / slowTime1) : 1f;
                float up = slowTime2 > 0f ? Mathf.Clamp01((slowTimeLength - elapsed) / slowTime2) : 1f;
                additionTimeScaleMultiplier = Mathf.Lerp(1f, slowTimeValueMin, Mathf.Min(down, up));
            }
        }
        Apply();
    }

    void Apply()
    {
        float target = baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        if (target != appliedTimeScale)
        {
            appliedTimeScale = target;
            Time.timeScale = target;
        }
    }
}

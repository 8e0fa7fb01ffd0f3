using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar showing CurrentValue out of MaxValue. SetValue sets the value at once; the fill image
/// follows it over a few frames, or at once with UpdateInstantly.
/// </summary>
public class UIBar : MonoBehaviour
{
    public Image realFill;
    public float MaxValue = 1f;
    public float CurrentValue;
    // Share of the whole bar the fill moves each second while it catches up.
    public float fillSpeed = 2f;

    public float Ratio
    {
        get { return MaxValue > 0f ? Mathf.Clamp01(CurrentValue / MaxValue) : 0f; }
    }

    public virtual void SetValue(float value)
    {
        CurrentValue = Mathf.Clamp(value, 0f, MaxValue);
    }

    public void UpdateInstantly()
    {
        if (realFill != null)
        {
            realFill.fillAmount = Ratio;
        }
    }

    protected virtual void Update()
    {
        if (realFill != null)
        {
            realFill.fillAmount = Mathf.MoveTowards(realFill.fillAmount, Ratio, fillSpeed * Time.unscaledDeltaTime);
        }
    }
}

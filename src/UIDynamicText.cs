/*
 * Popup and FloatUp both set the text through Show, then set a lifetime and whether the text
 * rises. Update moves it up by riseSpeed times the frame's delta and gives it back to the pool
 * once the lifetime runs out. Only FloatUp can run on unscaled time, which keeps it moving while
 * the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup text (or icon) of the battle: shown for a while, rising unless kept in place, then
/// given back to the battle's object pool.
/// </summary>
public class UIDynamicText : MonoBehaviour
{
    public enum PopupStyle
    {
        fast,
        normal,
        keep
    }

    public Text text;
    public Image icon;
    public float normalDuration = 1f;
    public float fastDuration = 0.5f;
    // Pixels per second the text rises.
    public float riseSpeed = 60f;

    private float timeLeft;
    private bool rising;
    private bool unscaled;

    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
        icon.enabled = sprite != null;
    }

    public void Popup(string txt, Color color, float size, PopupStyle style = PopupStyle.normal)
    {
        Show(txt, color, size);
        // fast lasts fastDuration, while normal and keep both last normalDuration; keep only stays
        // still.
        timeLeft = style == PopupStyle.fast ? fastDuration : normalDuration;
        rising = style != PopupStyle.keep;
        unscaled = false;
    }

    public void FloatUp(string txt, Color color, float size, bool unscaledTime)
    {
        Show(txt, color, size);
        timeLeft = normalDuration;
        rising = true;
        unscaled = unscaledTime;
    }

    void Show(string txt, Color color, float size)
    {
        if (text != null)
        {
            text.text = txt;
            text.color = color;
            // The font size is whole pixels, so a size of 23.6 becomes 24.
            text.fontSize = Mathf.RoundToInt(size);
        }
    }

    void Update()
    {
        float dt = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        if (rising)
        {
            transform.position += Vector3.up * riseSpeed * dt;
        }
        // Example: a normal popup with normalDuration 1 and riseSpeed 60 rises about 60 pixels
        // before it is pooled.
        timeLeft -= dt;
        if (timeLeft <= 0f)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }
}

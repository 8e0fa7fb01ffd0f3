using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flipper hint of the flipper tutorial: a button drawing that shows itself pressed for a
/// moment on Press. In auto mode, until ExitAutoMode, it presses itself every autoInterval.
/// </summary>
public class UI_gameplay_hint_button : MonoBehaviour
{
    public Image image;
    public Sprite normalSprite;
    public Sprite pressedSprite;
    public float pressDuration = 0.2f;
    public float autoInterval = 1f;

    private bool autoMode = true;
    private float pressedTimeLeft;
    private float nextAutoPress;

    public void ExitAutoMode()
    {
        autoMode = false;
    }

    public void Press()
    {
        pressedTimeLeft = pressDuration;
        image.sprite = pressedSprite;
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (autoMode)
        {
            nextAutoPress -= dt;
            if (nextAutoPress <= 0f)
            {
                nextAutoPress = autoInterval;
                Press();
            }
        }
        if (pressedTimeLeft > 0f)
        {
            pressedTimeLeft -= dt;
            if (pressedTimeLeft <= 0f)
            {
                image.sprite = normalSprite;
            }
        }
    }
}

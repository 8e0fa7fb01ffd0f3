using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gacha capsule of the reward panel. playHalf shakes it open a crack and raises
/// onHalfOpened after halfDuration; playFull opens it and raises onFullOpened after
/// fullDuration (both in real time). Initialize closes it; setToOpenedFrame shows it open at once.
/// </summary>
public class UI_OpenGachaAnimation : MonoBehaviour
{
    public static event Action onHalfOpened;
    public static event Action onFullOpened;

    public Image topImage;
    public Image botImage;
    public float halfDuration = 0.5f;
    public float fullDuration = 1f;
    // How far the top half rises when the capsule is open.
    public float openHeight = 200f;

    private Vector3 closedPosition;
    private bool playing;
    private bool full;
    private float timeLeft;

    void Awake()
    {
        closedPosition = topImage.transform.localPosition;
    }

    public void setImage(Sprite top, Sprite bot)
    {
        topImage.sprite = top;
        botImage.sprite = bot;
    }

    public void Initialize()
    {
        playing = false;
        topImage.transform.localPosition = closedPosition;
    }

    public void playHalf()
    {
        Play(false, halfDuration);
    }

    public void playFull()
    {
        Play(true, fullDuration);
    }

    public void setToOpenedFrame()
    {
        playing = false;
        topImage.transform.localPosition = closedPosition + Vector3.up * openHeight;
    }

    void Play(bool fullOpen, float duration)
    {
        full = fullOpen;
        timeLeft = duration;
        playing = true;
    }

    void Update()
    {
        if (!playing)
        {
            return;
        }
        timeLeft -= Time.unscaledDeltaTime;
        if (timeLeft > 0f)
        {
            return;
        }
        playing = false;
        topImage.transform.localPosition = closedPosition + Vector3.up * (full ? openHeight : openHeight * 0.1f);
        Action opened = full ? onFullOpened : onHalfOpened;
        if (opened != null)
        {
            opened();
        }
    }
}

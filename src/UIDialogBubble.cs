using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A speech bubble. Its text is typed out letter by letter (or shown whole in normal style); once
/// all is shown it stays a random time between minWait and maxWait, or until a tap after minWait,
/// then finishes: OnDialogOver is called and the bubble destroyed. Bubbles in the world canvas
/// follow game time, the others real time.
/// </summary>
public class UIDialogBubble : MonoBehaviour
{
    public enum Style
    {
        typing,
        normal
    }

    public Text text;
    public Image bubble;
    // Seconds per typed letter.
    public float typingInterval = 0.03f;

    public Action OnDialogBegan;
    public Action OnDialogOver;

    private string content;
    private int shownLetters;
    private float typingTime;
    private float shownTime;
    private float minWait;
    private float stayTime;
    private bool inWorld;
    private bool finished;

    public bool IsTyping
    {
        get { return shownLetters < content.Length; }
    }

    public void StartDialog(string txt, float _minWait, float _maxWait, bool isInWorld, Color bubbleColor, Color fontColor, Style style = Style.typing)
    {
        bubble.color = bubbleColor;
        text.color = fontColor;
        StartDialog(txt, _minWait, _maxWait, isInWorld, style);
    }

    public void StartDialog(string txt, float _minWait, float _maxWait, bool isInWorld, Style style)
    {
        content = txt ?? string.Empty;
        minWait = _minWait;
        stayTime = UnityEngine.Random.Range(_minWait, _maxWait);
        inWorld = isInWorld;
        shownLetters = style == Style.typing ? 0 : content.Length;
        typingTime = 0f;
        shownTime = 0f;
        finished = false;
        text.text = content.Substring(0, shownLetters);
        if (OnDialogBegan != null)
        {
            OnDialogBegan();
        }
    }

    void Update()
    {
        if (content == null || finished)
        {
            return;
        }
        float dt = inWorld ? Time.deltaTime : Time.unscaledDeltaTime;
        if (IsTyping)
        {
            typingTime += dt;
            shownLetters = Mathf.Min(content.Length, (int)(typingTime / typingInterval));
            text.text = content.Substring(0, shownLetters);
            return;
        }
        shownTime += dt;
        if (shownTime >= stayTime || (shownTime >= minWait && Input.GetMouseButtonDown(0)))
        {
            FinishDialog();
        }
    }

    /// <summary>
    /// Ends the dialog now, whether or not its text was all shown.
    /// </summary>
    public void FinishDialog()
    {
        if (finished)
        {
            return;
        }
        finished = true;
        if (OnDialogOver != null)
        {
            OnDialogOver();
        }
        Destroy(gameObject);
    }
}

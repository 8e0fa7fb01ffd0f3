/*
 * Shows a full-screen loading panel and runs one coroutine that sets the display text every frame.
 * When auto-finish is on, the coroutine counts down a 20-second budget in unscaled time, and once
 * the budget runs out it hides the panel and logs a timeout warning. display starts the coroutine
 * only if none is running and otherwise restarts the budget; hide stops the coroutine and clears
 * state so the next display starts afresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UI_LoadingPanel : MonoBehaviour
{
    public GameObject background;
    public GameObject foreground;
    public Text displayText;

    private StringBuilder stringBuilder;
    private Coroutine mainCoroutine;

    private float maxWaitTime = 20f;

    public float timeOutTime;

    private string suffix = "...";

    bool _autoFinish = true;

    void Awake()
    {
        stringBuilder = new StringBuilder(100);
    }

    string mainString = string.Empty;
    public string MainString
    {
        set
        {
            mainString = value;
            // A new main string restarts a running coroutine in the previous auto-finish mode,
            // which also restarts the 20-second budget. While the panel is hidden, the string is
            // only stored for the next display.
            if(mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
                mainCoroutine = StartCoroutine(callbackFunction(_autoFinish));
            }
        }
    }

    public void display(bool autoFinish = true)
    {
        background.SetActive(true);
        foreground.SetActive(true);

        if (mainCoroutine == null)
        {
            mainCoroutine = StartCoroutine(callbackFunction(autoFinish));
        }
        else
        {
            // Calling display again while the panel is showing extends the wait to a full 20
            // seconds from now.
            maxWaitTime = 20f;
        }
    }

    public void hide()
    {
        background.SetActive(false);
        foreground.SetActive(false);
        StopAllCoroutines();
        mainCoroutine = null;
        mainString = string.Empty;
    }

    public IEnumerator callbackFunction(bool autoFinish)
    {
        string _mainString = mainString;
        // Remembered so that the MainString setter can restart the coroutine in the same mode.
        _autoFinish = autoFinish;
        int baseLength = _mainString.Length;
        float updateTime = Time.time;
        int numDots = 0;
        maxWaitTime = 20f;
        // The predicate always returns true, so this wait never ends on its own; the coroutine
        // stops only when hide calls StopAllCoroutines, including from the timeout, or when the
        // MainString setter restarts it.
        yield return new WaitWhile(() =>
        {

            if (autoFinish)
            {
                //Checking for timeouts
                if (maxWaitTime < 0f)
                {
                    timeoutFunction();
                }
                else
                {
                    // Unscaled time keeps the timeout running even when Time.timeScale is 0.
                    maxWaitTime -= Time.unscaledDeltaTime;
                }

            }
            // The length is capped at the builder's length so ToString never reads past its end.
            displayText.text = stringBuilder.ToString(0, Mathf.Min(baseLength + numDots, stringBuilder.Length));


            return true;
        });
    }

    public void timeoutFunction()
    {
        hide();
        Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.warning_RequestTimeout, false, false,false,false,null,"confirm", null);
    }
}

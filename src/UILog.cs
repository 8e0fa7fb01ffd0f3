/*
 * Shows and hides a modal message panel with optional confirm and close callbacks. ShowLog can
 * freeze the game by setting the time scale to 0 and registers the panel on the panel stack.
 * HideLog restores the saved time scale, unregisters the panel and drops all button listeners.
 * isPausing and lastTimeScale are shared between the two calls, so the game is unpaused only by
 * HideLog. Both calls return early while the global controller is initialized and force-quitting.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class UILog : MonoBehaviour
{
    public Text text;
    public Button close_button;
    public Button confirm_button;
    public GameObject foreground;
    public GameObject background;
    public bool isShowing;
    private float lastTimeScale;
    private bool isPausing = false;

    public void ShowLog(string logs, bool append = false, bool pauseGame = true, bool editorOnly = true, bool hideClodeButton = false,
        Action onConfirmButtonClicked = null, string confirmText = "confirm", Action onCloseButtonClicked = null)
    {
        if (GlobalGameController.initialized && Singleton<GlobalGameController>.Instance.ForceQuit)
        {
            return;
        }

        // editorOnly defaults to true, so a call that keeps the defaults returns here without
        // showing anything.
        if (editorOnly)
        {
            //do nothing 
            return;
        }

        close_button.gameObject.SetActive(!hideClodeButton);

        this.foreground.SetActive(true);
        this.background.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.uilog));
        if (pauseGame)
        {
            // The time scale is saved only on the first pausing show, so a second ShowLog while
            // paused does not overwrite the saved value with 0.
            if (!isPausing)
            {
                lastTimeScale = Time.timeScale;
            }
            Time.timeScale = 0;
            isPausing = true;
        }

        if (append)
        {
            text.text += "\r\n" + logs;
        }
        else
        {
            this.text.text = logs;
        }

        isShowing = true;
        string str = confirmText;
        // confirmText is first used as a key into the localized UI strings; if no entry matches,
        // the raw text is shown on the button.
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(confirmText, out str))
        {
            str = confirmText;
        }
        confirm_button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = str;

        if (onConfirmButtonClicked != null)
        {
            confirm_button.gameObject.SetActive(true);
            // Listeners are cleared before a new one is added, so repeated shows do not stack up
            // handlers from earlier calls.
            confirm_button.onClick.RemoveAllListeners();
            confirm_button.onClick.AddListener(() => { onConfirmButtonClicked.Invoke(); });
        }
        else
        {
            confirm_button.gameObject.SetActive(false);
            confirm_button.onClick.RemoveAllListeners();
        }

        // With no close callback, the close button is left with no listeners at all.
        close_button.onClick.RemoveAllListeners();
        if (onCloseButtonClicked != null)
        {
            close_button.onClick.AddListener(() => { onCloseButtonClicked.Invoke(); });
        }

    }

    public void HideLog()
    {
        if (GlobalGameController.initialized && Singleton<GlobalGameController>.Instance.ForceQuit)
        {
            return;
        }

        isShowing = false;

        // The time scale is restored only if a ShowLog paused the game, which leaves a time scale
        // set elsewhere untouched.
        if (isPausing)
        {
            Time.timeScale = lastTimeScale;
            isPausing = false;
        }

        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.uilog);

        this.foreground.SetActive(false);
        this.background.SetActive(false);
        if (confirm_button != null)
        {
            confirm_button.onClick.RemoveAllListeners();
            confirm_button.gameObject.SetActive(false);
        }
        close_button.onClick.RemoveAllListeners();
    }

}

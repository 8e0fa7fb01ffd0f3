using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The canvas kept across scenes: the log window, the mentor, the interlude, the loading page
/// and waiting panel, the screen fader and a full-screen image.
/// </summary>
public class UIGlobalCanvas : Singleton<UIGlobalCanvas>
{
    /// <summary>
    /// A black full-screen image faded over the scene.
    /// </summary>
    [Serializable]
    public class ScreenFader
    {
        public Image image;
        public float duration = 0.5f;

        /// <summary>
        /// Darkens the screen, then calls back with "FadeOut".
        /// </summary>
        public void FadeOut(Action<string> onFinished = null)
        {
            Instance.StartCoroutine(Fade(1f, "FadeOut", onFinished));
        }

        /// <summary>
        /// Clears the screen, then calls back with "FadeIn".
        /// </summary>
        public void FadeIn(Action<string> onFinished = null)
        {
            Instance.StartCoroutine(Fade(0f, "FadeIn", onFinished));
        }

        private IEnumerator Fade(float alpha, string name, Action<string> onFinished)
        {
            if (image != null)
            {
                image.gameObject.SetActive(true);
                image.CrossFadeAlpha(alpha, duration, true);
            }
            yield return new WaitForSecondsRealtime(duration);
            if (image != null && alpha <= 0f)
            {
                image.gameObject.SetActive(false);
            }
            if (onFinished != null)
            {
                onFinished(name);
            }
        }
    }

    public UILog uiLog;
    public UIMentor uiMentor;
    public UIInterlude uiInterlude;
    public LoadingPage loadingPage;
    public UI_LoadingPanel waitingPanel;
    public ScreenFader screenFader = new ScreenFader();
    public Image globalImage;

    protected UIGlobalCanvas() { }
}

/*
 * FocusOnThisObject stops any running focus or defocus and starts FocusCoroutine, which sets the
 * slow time scale, optionally pauses zombie behaviour and has the battle camera move to this
 * position. OnCameraFocused fires after moveToTime. Defocus restores time and behaviour, sends the
 * camera back and fires OnCameraDefocused after moveToTime. All waits are in real seconds, so they
 * last as set despite the slowed time scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Brings the camera onto this object, in slow motion, for focusTime seconds of real time (until
/// Defocus when focusTime is 0 or less), then back.
/// </summary>
public class FocusPropCinematic : MonoBehaviour
{
    public float timeScale = 0.2f;
    public float focusTime = 2f;
    public float moveToTime = 1f;
    public bool doPauseCharacterBehavior;
    public AudioClip sfx_defocus;
    public UnityEvent OnCameraFocused = new UnityEvent();
    public UnityEvent OnCameraDefocused = new UnityEvent();

    bool focusing;

    public void FocusOnThisObject()
    {
        // This also cancels a running defocus, so its OnCameraDefocused is then skipped.
        StopAllCoroutines();
        StartCoroutine(FocusCoroutine());
    }

    IEnumerator FocusCoroutine()
    {
        focusing = true;
        if (doPauseCharacterBehavior)
            SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
        Time.timeScale = timeScale;
        SingleInstance<BattleController>.Instance.CameraLogic.FocusOnTarget(transform.position, moveToTime);
        yield return new WaitForSecondsRealtime(moveToTime);
        OnCameraFocused.Invoke();
        if (focusTime > 0f)
        {
            yield return new WaitForSecondsRealtime(focusTime);
            // focusing is still true here, so this Defocus goes through.
            Defocus(false);
        }
    }

    /// <summary>
    /// Back to the battle view; systemSFX plays the defocus sound.
    /// </summary>
    public void Defocus(bool systemSFX = false)
    {
        // A second Defocus, or one without a focus, is ignored.
        if (!focusing)
            return;
        focusing = false;
        StopAllCoroutines();
        StartCoroutine(DefocusCoroutine(systemSFX));
    }

    IEnumerator DefocusCoroutine(bool systemSFX)
    {
        // The time scale returns to 1, not to its value before focusing.
        Time.timeScale = 1f;
        if (doPauseCharacterBehavior)
            SingleInstance<BattleController>.Instance.PauseZombieBehavior = false;
        if (systemSFX && sfx_defocus != null)
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_defocus);
        SingleInstance<BattleController>.Instance.CameraLogic.OnDefocusTarget();
        yield return new WaitForSecondsRealtime(moveToTime);
        OnCameraDefocused.Invoke();
    }
}

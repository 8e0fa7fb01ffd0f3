/*
 * Runs a one-shot trip from start to end, pauses at the end, then returns to start, firing a
 * UnityEvent and toggling a particle effect at each stage. Trigger and returnToNormal cancel any
 * running trip and carry on from the current position. The distance already covered becomes a head
 * start on the leg timer. timer and destTimer are shared by every leg.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class MoveBetweenPoints_Ext : MonoBehaviour
{
    [Header("VFX")]
    public ParticleSystem startToEndVFX;
    public ParticleSystem EndToStartVFX;

	[Header("Reference")]
	public Transform startPos;

	public Transform endPos;

	[Header("Timers")]
    public float startToEndDuration;

    public float peakPauseDuration;

    public float endToStartDuration;

    public float returnDuration;

    [Header("Events")]
    public UnityEvent OnBeginStartToEnd;

    public UnityEvent OnReachEnd;

    public UnityEvent OnBeginEndToStart;

    public UnityEvent OnReachStart;

    public UnityEvent OnReturnBegin;

    public UnityEvent OnReturned;

    private Vector3 destinationPosition;
    private float timer;
    private float destTimer;
    private bool isMoving;

    [Header("Other")]
    public bool hasSmoothAnimationBetweenStartToEnd = true;

    public bool hasSmoothAnimationBetweenEndToStart = true;

    void Awake()
    {
        if (startPos == null || endPos == null)
        {
            this.enabled = false;
            return;
        }

        transform.position = startPos.position;

        // Both effects begin stopped so that each plays only during its own leg.
        setVFX(startToEndVFX, false);
        setVFX(EndToStartVFX, false);
    }

    public void Trigger()
    {
        // StopAllCoroutines leaves effects playing, so both are cleared first. isMoving is set
        // again by the new coroutine.
        if (isMoving)
        {
            setVFX(startToEndVFX, false);
            setVFX(EndToStartVFX, false);
            StopAllCoroutines();
        }
        StartCoroutine(MoveCoroutine());
    }

    public void returnToNormal()
    {
        if (isMoving)
        {
            setVFX(startToEndVFX, false);
            setVFX(EndToStartVFX, false);
            StopAllCoroutines();
        }

        StartCoroutine(ReturnCoroutine());
    }

    IEnumerator ReturnCoroutine()
    {
        isMoving = true;

        setVFX(EndToStartVFX, true);
        var curPos = transform.position;
        var distNormal = (endPos.position - startPos.position).magnitude;
        var distCurrent = (startPos.position - curPos).magnitude;
        // The head start is the progress made toward start. With start and end 10 apart, the
        // object 4 from start and returnDuration 2, timer begins at 6/10 * 2 = 1.2. Lerp at 1.2/2
        // = 0.6 from end then lands 4 from start. At start, timer equals destTimer and the loop is
        // skipped.
        timer = (distNormal - distCurrent) / distNormal * returnDuration;
        destTimer = returnDuration;

        OnReturnBegin.Invoke();

        while (timer < destTimer)
        {
            if (hasSmoothAnimationBetweenEndToStart)
            {
                transform.position = Vector3.Lerp(endPos.position, startPos.position, timer / destTimer);
            }

            else
            {
                // Without smoothing, timer is cut to whole seconds, so the object jumps once per
                // second. For example, destTimer 3 and timer 1.7 give t = 1/3. A leg shorter than
                // one second stays put until the snap after the loop.
                transform.position = Vector3.Lerp(endPos.position, startPos.position, (int)timer / destTimer);
            }

            timer += Time.deltaTime;
            yield return null;
        }

        OnReturned.Invoke();

        setVFX(EndToStartVFX, false);

        transform.position = startPos.position;
        isMoving = false;
    }

    IEnumerator MoveCoroutine()
    {
        isMoving = true;

        var curPos = transform.position;
        var distNormal = (endPos.position - startPos.position).magnitude;
        var distCurrent = (endPos.position - curPos).magnitude;
        // Here the head start is measured from end: at start, distCurrent equals distNormal and
        // timer is 0.
        timer = (distNormal - distCurrent) / distNormal * startToEndDuration;
        destTimer = startToEndDuration;

        setVFX(startToEndVFX, true);

        OnBeginStartToEnd.Invoke();

        while (timer < destTimer)
        {
            if (hasSmoothAnimationBetweenStartToEnd)
            {
                transform.position = Vector3.Lerp(startPos.position, endPos.position, timer / destTimer);
            }

            else
            {
                transform.position = Vector3.Lerp(startPos.position, endPos.position, (int)timer / destTimer);
            }

            timer += Time.deltaTime;

            yield return null;
        }

        OnReachEnd.Invoke();

        setVFX(startToEndVFX, false);

        // The loop's last frame falls short of destTimer, so the position is snapped exactly onto
        // end.
        transform.position = endPos.position;

        #region Peak Pause Yield Section

        // Uses scaled time, so slow motion or a zero timeScale stretches the pause.
        yield return new WaitForSeconds(peakPauseDuration);

        #endregion

        setVFX(EndToStartVFX, true);
        // The second leg always starts from zero because the object was just snapped onto end.
        timer = 0f;
        destTimer = endToStartDuration;

        OnBeginEndToStart.Invoke();

        while (timer < destTimer)
        {
            if (hasSmoothAnimationBetweenEndToStart)
            {
                transform.position = Vector3.Lerp(endPos.position, startPos.position, timer / destTimer);
            }

            else
            {
                transform.position = Vector3.Lerp(endPos.position, startPos.position, (int)timer / destTimer);
            }

            timer += Time.deltaTime;
            yield return null;
        }

        OnReachStart.Invoke();

        setVFX(EndToStartVFX, false);

        transform.position = startPos.position;
        isMoving = false;
    }

    private void setVFX(ParticleSystem vfx, bool state)
    {
        if (vfx != null)
        {
            if (state)
            {
                vfx.Play(true);
            }

            else
            {
                // StopEmittingAndClear also removes particles already alive, so the effect
                // vanishes at once. The true argument applies this to child systems too.
                vfx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}

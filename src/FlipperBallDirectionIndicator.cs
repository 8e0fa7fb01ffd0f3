/*
 * Each Update takes the first ball in the parent flipper's TouchingBalls and moves the effect onto
 * it, facing the direction FlipperPhysicalLogic.GetKickDirection gives from the kick anchor. The
 * effect starts and the static event fires only on the frame showing turns true. It stops when no
 * ball touches or the BattleController disables the indicator. Pause halts both Update and the
 * effect until Unpause.
 */
using UnityEngine;

/// <summary>
/// Shows, while a ball touches its flipper, the direction a press would kick the ball.
/// </summary>
public class FlipperBallDirectionIndicator : MonoBehaviour
{
    /// <summary>
    /// Raised when the indicator appears, with the ball's position and the kick direction.
    /// </summary>
    public static event System.Action<Vector3, Vector3> OnBallDirectionIndicatorEffective;

    public ParticleSystem indicatorFX;

    protected FlipperPhysicalLogic flipper;
    protected bool paused;
    protected bool showing;

    protected virtual void Awake()
    {
        // Found on a parent, so the indicator must sit under its flipper; without one Update does
        // nothing.
        flipper = GetComponentInParent<FlipperPhysicalLogic>();
    }

    /// <summary>
    /// Freezes the indicator as it is.
    /// </summary>
    public void Pause()
    {
        paused = true;
        if (indicatorFX != null)
            indicatorFX.Pause();
    }

    public void Unpause()
    {
        paused = false;
        if (indicatorFX != null && showing)
            indicatorFX.Play();
    }

    protected virtual void Update()
    {
        if (paused || flipper == null)
            return;

        // With no BattleController instance the indicator counts as enabled.
        bool enabledInBattle = SingleInstance<BattleController>.Instance == null || SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator;
        // Only the first touching ball is shown, even when several touch.
        PinballPhysicalLogic ball = flipper.TouchingBalls.Count > 0 ? flipper.TouchingBalls[0] : null;
        if (ball == null || !enabledInBattle)
        {
            if (showing && indicatorFX != null)
                indicatorFX.Stop();
            showing = false;
            return;
        }

        Vector3 position = ball.transform.position;
        Vector3 direction = FlipperPhysicalLogic.GetKickDirection(flipper.kickAnchor.position, position);
        if (indicatorFX != null)
        {
            indicatorFX.transform.position = position;
            // A ball level with the kick anchor gives a zero direction, which LookRotation cannot
            // use, so the last rotation is kept.
            if (direction != Vector3.zero)
                indicatorFX.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
        if (!showing)
        {
            showing = true;
            if (indicatorFX != null)
                indicatorFX.Play();
            if (OnBallDirectionIndicatorEffective != null)
                OnBallDirectionIndicatorEffective(position, direction);
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the survival mode's bonus rounds: StartGenerateStage builds the round's stage, a
/// subclass counts its duration down and calls Finish at the end.
/// </summary>
public abstract class SurvivalModeSpecialModeController : MonoBehaviour
{
    public static event System.Action<SurvivalModeSpecialModeController> OnSurvivalModeSpecialModeStarted;
    public static event System.Action<SurvivalModeSpecialModeController> OnSurvivalModeSpecialModeFinished;

    public int minPhase;
    /// <summary>
    /// Seconds the round lasts.
    /// </summary>
    public int duration = 20;
    public GameBoardSize gameBoardSize;

    protected float countStartTime;
    protected bool isCounting;
    /// <summary>
    /// True from when the round's stage is built until it finishes.
    /// </summary>
    protected bool isRunning;

    /// <summary>
    /// Seconds left of the round while it counts.
    /// </summary>
    public float RemainingTime { get { return isCounting ? Mathf.Max(0f, duration - (Time.time - countStartTime)) : duration; } }

    public void StartGenerateStage()
    {
        if (OnSurvivalModeSpecialModeStarted != null)
            OnSurvivalModeSpecialModeStarted(this);
        StartCoroutine(GenerateStage());
    }

    public abstract IEnumerator GenerateStage();

    public virtual void StartCountTime()
    {
        countStartTime = Time.time;
        isCounting = true;
    }

    public virtual void StopCountTime()
    {
        isCounting = false;
    }

    protected void Finish()
    {
        isRunning = false;
        StopCountTime();
        if (OnSurvivalModeSpecialModeFinished != null)
            OnSurvivalModeSpecialModeFinished(this);
    }

    /// <summary>
    /// Removes the damagable props standing on the field, to make room for the round.
    /// </summary>
    protected void ClearDamagableProps()
    {
        foreach (DamagablePropLogic prop in FindObjectsOfType<DamagablePropLogic>())
        {
            ExecuteEvents.Execute<IDeath>(prop.gameObject, null, (x, y) => x.OnDisappear());
        }
    }
}

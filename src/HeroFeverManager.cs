using System;
using UnityEngine;

/// <summary>
/// The hero's fever: while it lasts, balls, props and the stage change (OnEnterFever(true)), and
/// they change back when it ends (OnEnterFever(false)).
/// </summary>
public class HeroFeverManager : MonoBehaviour
{
    public static event Action<bool> OnEnterFever;

    bool inFever;
    bool paused;
    float feverTimer;

    public bool InFever { get { return inFever; } }

    public void EnterFever(float duration)
    {
        feverTimer = duration;
        if (inFever)
            return;
        inFever = true;
        if (OnEnterFever != null)
            OnEnterFever(true);
    }

    public void ExitFever()
    {
        if (!inFever)
            return;
        inFever = false;
        feverTimer = 0;
        if (OnEnterFever != null)
            OnEnterFever(false);
    }

    /// <summary>
    /// Stops the fever's countdown (during a bonus round, for example) until RecoverFever.
    /// </summary>
    public void PauseFever()
    {
        paused = true;
    }

    public void RecoverFever()
    {
        paused = false;
    }

    void Update()
    {
        if (!inFever || paused)
            return;
        feverTimer -= Time.deltaTime;
        if (feverTimer <= 0)
            ExitFever();
    }

    void OnDisable()
    {
        ExitFever();
    }
}

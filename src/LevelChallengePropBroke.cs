/*
 * Requires at least the number of destroyed props given in param1, with a default of 30. Each
 * OnDamagableObjectDie event for a DamagablePropLogic increments cur, and reaching the goal
 * succeeds the challenge and unsubscribes immediately. Otherwise StopTracking judges the count at
 * the end, and a lost battle fails the challenge even after an earlier success.
 */
using UnityEngine;
using System;

public class LevelChallengePropBroke : LevelChallenge
{
    private int goal;
    private int cur;

    public LevelChallengePropBroke()
    {
        type = LevelChallenge.Type.propBroke;
    }

    private void HandleOnPropDie(DamagableLogic dl)
    {
        // Only prop deaths count, but the goal check below runs on every death event.
        if(dl is DamagablePropLogic)
            cur++;

        if(cur >= goal)
        {
            Succeed();
            // The state is already success, so mid-battle this only unsubscribes.
            StopTracking();
        }
    }

    public override void StartTracking()
    {
        DamagableLogic.OnDamagableObjectDie += HandleOnPropDie;
        state = State.running;
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= HandleOnPropDie;
        if (BattleController.Instance.CurrentBattleState == BattleController.State.battleOver && BattleController.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
            return;
        }

        if (state == State.running)
        {
            if (CheckResult()) Succeed();
            else Fail();
        }
    }

    public override string GetCondition()
    {
        if (m_textData == null)
            return string.Empty;

        try
        {
            return string.Format(m_textData.description, goal);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if (!int.TryParse(data.param1, out goal))
        {
            // A bad parameter silently falls back to 30.
            goal = 30;
        }

        return true;
    }

    public override string GetProgressInfo()
    {
        if (m_textData == null)
            return string.Empty;

        if(state == State.completedOnce)
            return string.Empty;

        if(state == State.running || state == State.failed)
        {
            try 
            {
                // The progress template receives the props broken so far as {0} and the goal as
                // {1}.
                return string.Format(m_textData.progress, cur, goal);
            }
            catch(FormatException e)
            {
                if(state == State.running)
                    return generalText_Running;
                else
                    return generalText_Failed;
            }
        }
        else if(state == State.success)
        {
            return generalText_Success;
        }
        else
        {
            return string.Empty;
        }
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce || state == State.disabled)
            return 0;
        else
            return Mathf.Clamp01((float)cur/goal);
    }

    protected override bool CheckResult()
    {
        return cur >= goal;
    }
}

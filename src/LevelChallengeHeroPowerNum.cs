/*
 * Requires BattleController.skillUsesTotal to reach a goal taken from param1, with a default of
 * 10. The class subscribes to no events: it reads the running total whenever CheckResult runs.
 * That happens in StopTracking and, through the state switch in GetProgressInfo, whenever the
 * progress text is requested.
 */
using UnityEngine;
using System;

public class LevelChallengeHeroPowerNum : LevelChallenge
{
    private int goal;

    public LevelChallengeHeroPowerNum() 
    {
        type = LevelChallenge.Type.heroPowerNum;
    }

    public override void StartTracking()
    {
        // There is nothing to subscribe to, because the count is read straight from
        // BattleController.
        state = State.running;
    }

    public override void StopTracking()
    {
        // A lost battle fails the challenge even if the goal was reached.
        if (BattleController.Instance.CurrentBattleState == BattleController.State.battleOver && BattleController.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
            return;
        }

        if (state == State.running)
        {
            if (CheckResult())
                Succeed();
            else
                Fail();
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

        if (!Int32.TryParse(data.param1, out goal))
        {
            // A bad parameter silently falls back to 10.
            goal = 10;
        }

        return true;
    }

    public override string GetProgressInfo()
    {
        if (m_textData == null)
            return string.Empty;

        // Reading the progress text switches a running state to success once skill uses
        // reach the goal.
        if (state == State.running && CheckResult())
            state = State.success;
        
        if(state == State.completedOnce)
            return string.Empty;

        if(state == State.running || state == State.failed)
        {
            try
            {
                // The progress template receives the total skill uses as {0} and the goal as {1}.
                return string.Format(m_textData.progress, BattleController.Instance.skillUsesTotal, goal);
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
            return Mathf.Clamp01((float)BattleController.Instance.skillUsesTotal/goal);
    }

    protected override bool CheckResult()
    {
        return BattleController.Instance.skillUsesTotal >= goal;
    }
}

/*
 * Requires a combo of at least the value in param1, with a default of 100. Each combo reported by
 * ComboManager.OnComboStop raises curMax if it is larger, and a combo that reaches the goal
 * succeeds and unsubscribes at once. StopTracking also folds the combo manager's current combo
 * into curMax before judging, and a lost battle fails the challenge regardless.
 */
using UnityEngine;
using System;

public class LevelChallengeMaxCombo : LevelChallenge
{
    private int goal;
    private int curMax;

    public LevelChallengeMaxCombo()
    {
        type = LevelChallenge.Type.maxCombo;
    }

    private void HandleOnCombo(int count)
    {
        if(count > curMax)
            curMax = count;

        // Tests the reported count rather than curMax; the result is the same, since curMax is
        // never below the count.
        if(count >= goal)
        {
            Succeed();
            // Called mid-battle, this only unsubscribes and updates curMax, and the success
            // stands.
            StopTracking();
        }
    }

    public override void StartTracking()
    {
        state = State.running;
        ComboManager.OnComboStop += HandleOnCombo;
    }

    public override void StopTracking()
    {
        ComboManager.OnComboStop -= HandleOnCombo;

        // Counts the combo manager's current combo, which this handler has not received through
        // OnComboStop.
        curMax = Mathf.Max(BattleController.Instance.comboManager.CurrentCombo, curMax);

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
                // The progress template receives the best combo as {0} and the goal as {1}.
                return string.Format(m_textData.progress, curMax, goal);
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
            return Mathf.Clamp01((float)curMax/goal);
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
            goal = 100;
        }

        return true;
    }

    protected override bool CheckResult()
    {
        return curMax >= goal;
    }
}

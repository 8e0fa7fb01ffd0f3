/*
 * Fails when more balls leave the play field than param1 allows, with a default of 1. Each
 * non-clone ball reported by OnBallOutOfBounds increments cur. Exceeding max fails the challenge
 * at once and unsubscribes; otherwise StopTracking passes it unless the battle was lost.
 */
using UnityEngine;
using System;

public class LevelChallengeDropBall : LevelChallenge
{
    private int max;
    private int cur;

    public LevelChallengeDropBall()
    {
        type = LevelChallenge.Type.dropBall;
        negativeProgress = true;
    }

    private void HandleBallDrop(PinballGameLogic pg)
    {
        // Clone balls never count toward the limit.
        if (!pg.IsClone)
            cur++;

        if(cur > max)
        {
            state = State.failed;
            // The state is already failed, so this call only unsubscribes, and the running check
            // inside it is skipped.
            StopTracking();
        }
    }

    public override void StartTracking()
    {
        PinballGameLogic.OnBallOutOfBounds += HandleBallDrop;
        state = State.running;
    }

    public override void StopTracking()
    {
        PinballGameLogic.OnBallOutOfBounds -= HandleBallDrop;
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
            // The description template receives the allowed number of drops as {0}.
            return string.Format(m_textData.description, max);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if (!Int32.TryParse(data.param1, out max))
        {
            // Unlike some other challenges, a bad parameter falls back silently, with no error
            // logged.
            max = 1;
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
                // The progress template receives the drops so far as {0} and the allowed number as
                // {1}.
                return string.Format(m_textData.progress, cur, max);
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
            return Mathf.Clamp01((float)cur/(max+1));
    }

    protected override bool CheckResult()
    {
        return cur <= max;
    }
}

/*
 * Challenges the player to win within the time limit in param1, which defaults to 120 with a
 * logged error. StartTracking runs a coroutine on BattleController that checks CurrentBattleTime
 * each frame while the state is running and fails the challenge as soon as the limit is passed.
 * StopTracking settles the result at battle end and fails it whenever the battle was lost.
 */
using UnityEngine;
using System.Collections;
using System;

public class LevelChallengeBattleTime : LevelChallenge
{
    private int time;

    public LevelChallengeBattleTime()
    {
        type = LevelChallenge.Type.battleTime;
        // The limit is an upper bound, so a higher tracked number counts against the player.
        negativeProgress = true;
    }

    public override void StartTracking()
    {
        state = State.running;
        // BattleController hosts the coroutine because this class is not a MonoBehaviour.
        BattleController.Instance.StartCoroutine(CountTimeCoroutine());
    }

    public override void StopTracking()
    {
        // A lost battle fails the challenge even if the time was still within the limit.
        if(BattleController.Instance.CurrentBattleState == BattleController.State.battleOver && BattleController.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
            return;
        }

        if(state == State.running)
        {
            bool success = CheckResult();
            if (success)
                Succeed();
            else
                Fail();
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if(!Int32.TryParse(data.param1, out time))
        {
            time = 120;
            Debug.LogError("Failed to set the condition of objective " + type);
        }

        return true;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
            return string.Empty;

        try
        {
            return string.Format(m_textData.description, time);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override string GetProgressInfo()
    {
        if (m_textData == null)
            return string.Empty;

        if(state == State.completedOnce)
            return string.Empty;

        string prgInfo;
        if(state == State.running)
        {
            try 
            {
                // The progress template receives the elapsed battle time as {0} and the limit as
                // {1}.
                prgInfo = string.Format(m_textData.progress, BattleController.Instance.CurrentBattleTime, time);
            }
            catch(FormatException e)
            {
                // On a bad template, the raw progress text is shown while running, but the generic
                // failed text is shown once the challenge has failed.
                prgInfo = m_textData.progress;
            }
        }
        else if(state == State.success)
        {
            return generalText_Success;
        }
        else if(state == State.failed)
        {
            try
            {
                prgInfo = string.Format(m_textData.progress, BattleController.Instance.CurrentBattleTime, time);
            }
            catch(FormatException e)
            {
                prgInfo = generalText_Failed;
            }
        }
        else
        {
            return string.Empty;
        }

        return prgInfo;
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce || state == State.disabled)
            return 0;
        else
            return Mathf.Clamp01((float)BattleController.Instance.CurrentBattleTime/time);
    }

    protected override bool CheckResult()
    {
        // Reaching the limit exactly still passes; with time 120, only a battle time above 120
        // fails.
        return BattleController.Instance.CurrentBattleTime <= time;
    }

    IEnumerator CountTimeCoroutine()
    {
        // WaitWhile re-evaluates this every frame; returning false ends the wait and the
        // coroutine, which happens right after a Fail or once the state leaves running.
        yield return new WaitWhile(() => {
            if(state == State.running)
            {
                if(!CheckResult())
                {
                    Fail();
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        });
    }
}

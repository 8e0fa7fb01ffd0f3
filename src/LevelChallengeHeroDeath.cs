using UnityEngine;
using System;

/// <summary>
/// Allows at most param1 hero deaths in the battle. Each OnHeroDead event increments heroDeathNum
/// and fails the challenge once it passes the limit. StopTracking unsubscribes and, for a battle
/// that was not lost, succeeds if the count stayed within the limit.
/// </summary>
public class LevelChallengeHeroDeath : LevelChallenge
{
    int maxDeathNum;
    int heroDeathNum;

    public LevelChallengeHeroDeath()
    {
        type = LevelChallenge.Type.heroDeath;
        negativeProgress = true;
    }

    public override void StartTracking()
    {
        state = State.running;
        DamagableHeroLogic.OnHeroDead += DamagableHeroLogic_OnHeroDead;
    }

    public override void StopTracking()
    {
        DamagableHeroLogic.OnHeroDead -= DamagableHeroLogic_OnHeroDead;
        // A lost battle fails the challenge regardless of the death count.
        if (BattleController.Instance.CurrentBattleState == BattleController.State.battleOver && BattleController.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
            return;
        }
        if (state == State.running)
        {
            bool success = CheckResult();
            if (success)
                Succeed();
            else
                Fail();
        }
    }

    private void DamagableHeroLogic_OnHeroDead(Hero hero)
    {
        // Every death counts, whichever hero died.
        heroDeathNum++;
        if (!CheckResult()) Fail();
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if (!Int32.TryParse(data.param1, out maxDeathNum))
        {
            // A bad parameter silently sets the limit to 0, so the first death fails the
            // challenge.
            maxDeathNum = 0;
        }

        return true;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
            return string.Empty;

        try
        {
            return string.Format(m_textData.description, maxDeathNum);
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
                // The progress template receives the deaths so far as {0} and the limit as {1}.
                prgInfo = string.Format(m_textData.progress, heroDeathNum, maxDeathNum);
            }
            catch(FormatException e)
            {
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
                prgInfo = string.Format(m_textData.progress, heroDeathNum, maxDeathNum);
            }
            catch(FormatException e)
            {
                // Unlike the running branch, a failed challenge with a bad template shows the
                // generic failed text.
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
            return Mathf.Clamp01((float)heroDeathNum/(maxDeathNum+1));
    }

    protected override bool CheckResult()
    {
        return heroDeathNum <= maxDeathNum;
    }
}

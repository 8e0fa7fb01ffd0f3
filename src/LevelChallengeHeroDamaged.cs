/*
 * Allows at most param1 hits on heroes during the battle, with a default of 1 and a logged error
 * if parsing fails. Every OnHeroDamaged event adds one to heroDamagedCount and fails the challenge
 * as soon as the count passes the limit. The handler stays subscribed until StopTracking, which
 * also decides the result when the battle ends.
 */
using UnityEngine;
using System;

public class LevelChallengeHeroDamaged : LevelChallenge
{
    int maxDamagedNum;
    int heroDamagedCount;

    public LevelChallengeHeroDamaged()
    {
        type = LevelChallenge.Type.heroDamaged;
        negativeProgress = true;
    }

    public override void StartTracking()
    {
        state = State.running;
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    public override void StopTracking()
    {
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;

        // A lost battle fails the challenge regardless of how few hits were taken.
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

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        // Counts each event regardless of which hero was hit or how much damage was dealt.
        heroDamagedCount++;
        // Later hits call Fail again, which leaves the state at failed.
        if (!CheckResult()) Fail();
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if (!Int32.TryParse(data.param1, out maxDamagedNum))
        {
            maxDamagedNum = 1;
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
            // The description template receives the hit limit as {0}.
            return string.Format(m_textData.description, maxDamagedNum);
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
                // The progress template receives the hits so far as {0} and the limit as {1}.
                prgInfo = string.Format(m_textData.progress, heroDamagedCount, maxDamagedNum);
            }
            catch(FormatException e)
            {
                // On a bad template, the raw text is shown while running; after failure, the
                // generic failed text is shown.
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
                prgInfo = string.Format(m_textData.progress, heroDamagedCount, maxDamagedNum);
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
            return Mathf.Clamp01((float)heroDamagedCount/(maxDamagedNum+1));
    }

    protected override bool CheckResult()
    {
        return heroDamagedCount <= maxDamagedNum;
    }
}

/*
 * Counts battle effects applied to enemy-layer objects during a battle, counting either any effect
 * or only the one named by param1, and succeeds once the count reaches the minimum from param2.
 * The handler marks success as soon as the count is reached but stays subscribed until
 * StopTracking, which unsubscribes and settles the result.
 */
using UnityEngine;
using System;

public class LevelChallengeBattleEffectNum : LevelChallenge
{
    private BattleEffectName targetBattleEffectName;
    private int minBattleEffectNum;

    private int battleEffectCount;

    public LevelChallengeBattleEffectNum() 
    {
        type = LevelChallenge.Type.battleEffectNum;
    }

    public override void StartTracking()
    {
        state = State.running;
        EffectableObject.OnBattleEffectAdded += EffectableObject_OnBattleEffectAdded;
    }

    private void EffectableObject_OnBattleEffectAdded(EffectableObject effectable, BattleEffect effect)
    {
        if(effectable.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            // A target of None counts every effect.
            if (targetBattleEffectName == BattleEffectName.None || effect.EffectName == targetBattleEffectName)
            {
                battleEffectCount++;
                // Succeed moves state off running, so the later StopTracking check leaves this
                // success in place unless the battle was lost.
                if(CheckResult()) Succeed();
            }
        }
    }

    public override void StopTracking()
    {
        EffectableObject.OnBattleEffectAdded -= EffectableObject_OnBattleEffectAdded;
        // A lost battle overrides everything, including an earlier success.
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

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // Records whether param1 named a valid battle effect.
        bool flag = false;
        if(EnumExtensions.TryParseEnum<BattleEffectName>(targetBattleEffectName, data.param1, out targetBattleEffectName))
        {
            flag = true;
        }
        else
        {
            flag = false;
        }
        // The fallback of 30 applies only when param1 parsed; otherwise the failed TryParse leaves
        // the minimum at 0.
        if (!Int32.TryParse(data.param2, out minBattleEffectNum))
        {
            if(flag)
            {
                minBattleEffectNum = 30;
                Debug.LogError("Failed to set the condition of objective " + type);
            }
        }

        return true;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
            return string.Empty;

        try
        {
            // Looks up a localized name under the "be_" key; if none is found, the raw enum name
            // is shown.
            string battleEffectName = "be_" + targetBattleEffectName.ToString();
            string localizedName;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(battleEffectName, out localizedName))
                battleEffectName = localizedName;
            // The description template receives the effect name as {0} and the minimum as {1}; if
            // formatting throws, the template is shown unformatted.
            return string.Format(m_textData.description, battleEffectName, minBattleEffectNum);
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

        if(state == State.running || state == State.failed)
        {
            try
            {
                // The progress template receives the current count as {0} and the minimum as {1}.
                return string.Format(m_textData.progress, battleEffectCount, minBattleEffectNum);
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
            return Mathf.Clamp01((float)battleEffectCount/minBattleEffectNum);
    }

    protected override bool CheckResult()
    {
        return battleEffectCount >= minBattleEffectNum;
    }
}

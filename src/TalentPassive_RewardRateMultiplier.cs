/*
 * While active, multiplies the BattleController's additionalRewardRateMultiplier by a factor from
 * param_1 (default 2); End divides its own factor back out.
 */
using System;
using UnityEngine;

public class TalentPassive_RewardRateMultiplier : TalentPassive
{
    public float additionalRewardRateMultiplier = 2;

    public TalentPassive_RewardRateMultiplier(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out additionalRewardRateMultiplier))
        {
            additionalRewardRateMultiplier = 2;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // The description shows the bonus as a percentage above normal: a factor of 2 gives
            // 100, and 1.5 gives 50.
            return string.Format(base.GetDescription(), (additionalRewardRateMultiplier - 1) * 100);
        }
        catch (FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);

        // Multiplying rather than assigning lets factors stack; 2 applied to a current value of
        // 1.5 gives 3.
        SingleInstance<BattleController>.Instance.additionalRewardRateMultiplier *= additionalRewardRateMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.additionalRewardRateMultiplier /= additionalRewardRateMultiplier;
    }
}

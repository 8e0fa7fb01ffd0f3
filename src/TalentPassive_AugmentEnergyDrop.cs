/*
 * While active, sets the BattleController's additionalEnergyDropThreshold to an integer from
 * param_1 (default 50), and End sets it to 0. Both calls are guarded by isActivated, so repeated
 * calls change nothing.
 */
using System;
using UnityEngine;

public class TalentPassive_AugmentEnergyDrop : TalentPassive
{
    public int additionalEnergyThreshold = 50;

    public TalentPassive_AugmentEnergyDrop(Talent.SerializedData _data)
    {
        data = _data;
        if (!int.TryParse(data.param_1, out additionalEnergyThreshold))
        {
            additionalEnergyThreshold = 50;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // The threshold goes to the description unchanged, so a failed parse shows the default
            // 50.
            return string.Format(base.GetDescription(), additionalEnergyThreshold);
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

        SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold = additionalEnergyThreshold;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold = 0;
    }
}

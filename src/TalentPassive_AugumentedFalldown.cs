/*
 * While active, writes a factor from param_1 (default 2) into the BattleController's
 * additionalFalldownTime; End sets it to 0.
 */
using System;
using UnityEngine;

public class TalentPassive_AugumentedFalldown : TalentPassive
{
    public float additionalFalldownTimMultiplier = 2;

    public TalentPassive_AugumentedFalldown(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out additionalFalldownTimMultiplier))
        {
            additionalFalldownTimMultiplier = 2;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // The factor is shown as a percentage above normal, so 2 is shown as 100.
            return string.Format(base.GetDescription(), (additionalFalldownTimMultiplier - 1) * 100);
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

        // The factor itself is stored, not the percentage. It is assigned, so a second talent of
        // this kind would overwrite it rather than stack.
        SingleInstance<BattleController>.Instance.additionalFalldownTime = additionalFalldownTimMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.additionalFalldownTime = 0;
    }
}

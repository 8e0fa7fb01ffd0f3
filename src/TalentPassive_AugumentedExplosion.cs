/*
 * While active, multiplies the BattleController's additionalExplosionRadiusMultiplier by a factor
 * from param_1 (default 1.5); End divides that factor back out.
 */
using System;
using UnityEngine;

public class TalentPassive_AugumentedExplosion : TalentPassive
{
    public float additionalExplosionRadiusMultiplier = 1.5f;

    public TalentPassive_AugumentedExplosion(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out additionalExplosionRadiusMultiplier))
        {
            additionalExplosionRadiusMultiplier = 1.5f;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // The factor is shown as a percentage above normal, so the default 1.5 shows as 50.
            return string.Format(base.GetDescription(), (additionalExplosionRadiusMultiplier - 1) * 100);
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

        // Multiplying lets factors stack: two talents of 1.5 each turn 1 into 2.25. End then
        // divides out only this talent's factor.
        SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier *= additionalExplosionRadiusMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier /= additionalExplosionRadiusMultiplier;
    }
}

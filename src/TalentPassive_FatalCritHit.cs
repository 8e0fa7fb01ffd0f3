/*
 * While active, writes a health threshold and a damage multiplier into the BattleController, from
 * param_1 and param_2 with defaults 0.3 and 2.5. End sets them to 0 and 1.
 */
using System;
using UnityEngine;

public class TalentPassive_FatalCritHit : TalentPassive
{
    public float fatalHealthThreshold = 0.3f;
    public float fatalDamageMultiplier = 2.5f;

    public TalentPassive_FatalCritHit(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fatalHealthThreshold))
        {
            fatalHealthThreshold = 0.3f;
        }
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fatalDamageMultiplier))
        {
            fatalDamageMultiplier = 2.5f;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // Both values are shown as percentages: a threshold of 0.3 becomes 30, and a
            // multiplier of 2.5 becomes a bonus of 150.
            return string.Format(base.GetDescription(), fatalHealthThreshold * 100, (fatalDamageMultiplier - 1) * 100);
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

        // These are assigned, not multiplied, so the last talent of this kind to start decides
        // both values.
        SingleInstance<BattleController>.Instance.fatalHealthThreshold = fatalHealthThreshold;
        SingleInstance<BattleController>.Instance.fatalDamageMultiplier = fatalDamageMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.fatalHealthThreshold = 0;
        SingleInstance<BattleController>.Instance.fatalDamageMultiplier = 1;
    }
}

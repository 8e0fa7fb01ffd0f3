/*
 * Reads an integer from param_1 into defenseReductionAmount, falling back to 1. While active, it
 * sets the BattleController's zombieDefenseReduction to defenseReductionAmount, and End sets it
 * back to 0.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_ExorcistRadiant : TalentPassive
{
    //Settings
    public int defenseReductionAmount = 0;

    public TalentPassive_ExorcistRadiant(Talent.SerializedData _data)
    {
        data = _data;
        if (!Int32.TryParse(data.param_1, out defenseReductionAmount))
        {
            defenseReductionAmount = 1;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);

        SingleInstance<BattleController>.Instance.zombieDefenseReduction = defenseReductionAmount;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.zombieDefenseReduction = 0;
    }
}

/*
 * Parses a throw speed multiplier and a charging time multiplier from param_1 and param_2
 * (defaults 0.5 and 2) into static fields. While active, it sets the BattleController's
 * zombieRangedProjectileReduction flag, and End clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Alien_ProjectileWard : TalentPassive
{
    public static float throwSpeedMultiplier = 0.5f;
    public static float chargingTimeMultiplier = 2;

    public TalentPassive_Alien_ProjectileWard(Talent.SerializedData _data)
    {
        data = _data;
        // Because these fields are static, constructing any instance overwrites them for every
        // other. A failed parse restores the default rather than leaving 0.
        if (!Single.TryParse(data.param_1, out throwSpeedMultiplier))
        {
            throwSpeedMultiplier = 0.5f;
        }

        if (!Single.TryParse(data.param_2, out chargingTimeMultiplier))
        {
            chargingTimeMultiplier = 2;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);



        SingleInstance<BattleController>.Instance.zombieRangedProjectileReduction = true;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);

        SingleInstance<BattleController>.Instance.zombieRangedProjectileReduction = false;
    }
}

/*
 * Base for freeze talents, adding a DecorateEffect hook for chill effects that does nothing here.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

public class TalentBallMod_Freeze : TalentBallMod {

	public TalentBallMod_Freeze() { }


    public virtual void DecorateEffect(BattleEffectChill battleEffect)
    {

    }
}

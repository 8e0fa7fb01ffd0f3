/*
 * Base for fire talents. Subclasses set fx_fire_overrideStartColor, and the DecorateTarget and
 * DecorateEffect hooks for burn effects do nothing here.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class TalentBallMod_Ignite : TalentBallMod {

    public Color fx_fire_overrideStartColor;

	public TalentBallMod_Ignite() { }

    public virtual void DecorateTarget(EffectableObject targetEffectable)
    {
    }

    public virtual void DecorateEffect(BattleEffectBurn battleEffectBurn)
    {

    }
}

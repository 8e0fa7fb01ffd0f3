/*
 * Gives the hero a fury effect while its health is at or below a fraction of maximum, and removes
 * it once healing lifts health above that fraction. Start subscribes the two handlers to hero
 * damage and heal events. End unsubscribes them before checking isActivated, so they are removed
 * even when the talent never started. Each handler reads health from the hero that raised the
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Fury : TalentPassive
{
    private float healthThreshold = 0.3f;

    public TalentPassive_Fury(Talent.SerializedData _data)
    {
        data = _data;
        // param_1 is a fraction of maximum health.
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out healthThreshold)) healthThreshold = 0.3f;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], healthThreshold * 100);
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

        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
        DamagableHeroLogic.OnHeroHealed += DamagableHeroLogic_OnHeroHealed;
    }

    private void DamagableHeroLogic_OnHeroHealed(Hero hero, int amount)
    {
        IHealth hp = hero.MyGameObject.GetComponent<IHealth>();
        // Healing to exactly the threshold keeps fury; with MaxHP 200 and 0.3, it ends only above
        // 60.
        if (hp.CurrentHP > hp.MaxHP * healthThreshold)
        {
            BattleEffect furyEffect = hero.MyGameObject.GetComponent<IEffectable>().GetEffect(BattleEffectName.fury);
            if (furyEffect != null)
            {
                furyEffect.Die();
            }
        }
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        IHealth hp = hero.MyGameObject.GetComponent<IHealth>();
        // With MaxHP 200 and threshold 0.3, every hit that leaves 60 or less requests a fury
        // effect from the pool, on each such hit.
        if (hp.CurrentHP <= hp.MaxHP * healthThreshold)
        {
            BattleEffect furyEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, hero);
            if (furyEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(hero.MyGameObject, null, (x, y) => x.Add(furyEffect));
            }
        }
    }

    public override void End(Hero hero)
    {
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
        DamagableHeroLogic.OnHeroHealed -= DamagableHeroLogic_OnHeroHealed;
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
    }
}

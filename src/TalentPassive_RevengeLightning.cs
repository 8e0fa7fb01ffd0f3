/*
 * When an enemy damages a hero, this talent strikes that enemy back. A lightning effect spawns at
 * the enemy from the object pool, the enemy takes the damage times damageMultiplier, and it
 * receives a shock effect for shockTime. Start loads the lightning prefab and subscribes to hero
 * damage events, and End unsubscribes. One revengeDamageData field is reused for every strike, and
 * only its damage is set each time.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_RevengeLightning : TalentPassive
{
    // setting
    private float damageMultiplier = 2;
    private float shockTime = 5;
    private BattleEffect.BasicParam shockParam;
    //cache
    private GameObject fx_lightning_prefab;
    private string fx_lightning_prefab_path = "Prefabs/Particles/Particle_Thunder_LV3";
    private CalculatedDamageData revengeDamageData;

    public TalentPassive_RevengeLightning(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out damageMultiplier)) damageMultiplier = 2;
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out shockTime)) shockTime = 5;
        // Shock uses a fixed degree of 1; only its duration comes from the data.
        shockParam.initDegree = 1;
        shockParam.duration = shockTime;
    }

    public override string GetDescription()
    {
        try
        {
            // damageMultiplier is shown as a percentage of the damage taken, so 2 becomes 200.
            return string.Format(base.GetDescription(), damageMultiplier * 100, shockTime);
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
        fx_lightning_prefab = Resources.Load<GameObject>(fx_lightning_prefab_path);
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    private void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        if (fx_lightning_prefab == null)
        {
            return;
        }

        // Revenge triggers only for damage whose source is on the enemy layer, so damage without a
        // source is ignored.
        if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.enemyLayer))
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_lightning_prefab, damageData.source.transform.position);
            // Revenge damage is rounded up: 7 damage with multiplier 2 gives 14, and 5 with 1.5
            // gives 8.
            revengeDamageData.damage = Mathf.CeilToInt(damageData.damage * damageMultiplier);
            ExecuteEvents.Execute<IOnAppyDamage>(damageData.source, null, (x, y) => x.OnApplyDamage(revengeDamageData, true));
            BattleEffect shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
            if (shockEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(damageData.source, null, (x, y) => x.Add(shockEffect));
            }
        }
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }
}

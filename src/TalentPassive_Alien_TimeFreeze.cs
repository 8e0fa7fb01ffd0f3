/*
 * Gives every hit on a ship a dodgeChance roll before the damage is applied. On success the damage
 * becomes 0, and if the hit came from an enemy-layer object that accepts effects, that attacker
 * receives a 10-second timestop effect. Start hooks the static DamagableShip.beforeSufferDamage
 * event, and End and Clear both unhook it. Removing a handler that is not attached does nothing in
 * C#, so calling both is harmless.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Alien_TimeFreeze : TalentPassive
{
    BattleEffect.BasicParam timestopParam;
    float dodgeChance = 0.2f;
    public TalentPassive_Alien_TimeFreeze(Talent.SerializedData _data) : base()
    {
        data = _data;
        float t;
        if (float.TryParse(_data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out t))
        {
            dodgeChance = t;
        }
        else
        {
            dodgeChance = 0.2f;
        }

        timestopParam = new BattleEffect.BasicParam()
        {
            duration = 10f,
        };
    }

    public override string GetDescription()
    {
        try
        {
            // The chance is shown as a percentage, e.g. 0.2 formats as 20.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], dodgeChance * 100);
        }
        catch (Exception)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        base.Start(hero);

        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage += BeforeShipSufferDamage;
        }
    }

    public override void End(Hero hero)
    {
        base.End(hero);

        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
        }
    }

    public override void Clear()
    {
        base.Clear();

        if (SingleInstance<BattleController>.Instance != null)
        {
            DamagableShip.beforeSufferDamage -= BeforeShipSufferDamage;
        }
    }

    void BeforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        // Random.Range with float bounds can return either bound, so the <= test succeeds with
        // probability about dodgeChance. A chance of 1 always dodges.
        float chance = UnityEngine.Random.Range(0f, 1f);
        if (chance <= this.dodgeChance)
        {
            if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.enemyLayer) && ExecuteEvents.CanHandleEvent<IEffectable>(damageData.source))
            {
                BattleEffect timestop = Singleton<BattleEffectPool>.Instance.Get(
                        BattleEffectName.timestop,
                        timestopParam,
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero
                        );

                if (timestop != null)
                {
                    ExecuteEvents.Execute<IEffectable>(damageData.source, null, (x, y) =>
                    {
                        x.Add(timestop, false);
                    });
                }
            }
            // Damage is cancelled on every successful roll, whether or not the attacker could be
            // frozen.
            damageData.damage = 0;
        }
    }
}

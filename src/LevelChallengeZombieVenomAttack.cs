/*
 * Cuts the attack of non-boss zombies but makes every zombie hit poison the hero. StartTracking
 * subscribes to hero damage and zombie activation. Activation applies an attack multiplier, and
 * each qualifying hit pulls a poison effect from BattleEffectPool, configures it and adds it to
 * the hero. StopTracking removes both subscriptions, and GetCondition shows the attack reduction.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class LevelChallengeZombieVenomAttack : LevelChallengeMod
{
    #region Private fields
    BattleEffect.BasicParam effectParam;
    AttributeModifier attackModifier;

    /// <summary>
    /// Passed as the first argument of the poison effect's parameters.
    /// </summary>
    int effect_duration = 6;
    /// <summary>
    /// Attack factor is 1 - 0.7 = 0.3, shown as 70.
    /// </summary>
    float attackModValue = 0.7f;
    #endregion Private fields

    #region Constructor

    public LevelChallengeZombieVenomAttack() : base()
    {
        type = Type.zombieVenomAttack;
        // Built once and shared by every zombie it is applied to.
        attackModifier = new AttributeModifier(1 - attackModValue, AttributeModifierAlgorithmType.LinearMultiplication);
        effectParam = new BattleEffect.BasicParam(effect_duration, 1, false);
    }
    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, attackModValue * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }
    public override void StartTracking()
    {
        base.StartTracking();
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;

    }

    #endregion Public methods

    #region Private methods

    void DamagableHeroLogic_OnHeroDamaged(Hero hero, CalculatedDamageData damageData)
    {
        // filter out Damage from skill(which damage source is not a zombie)
        if (damageData.source != null && damageData.source.HasLayer(GlobalSettings.enemyLayer) 
            && damageData.source.CompareTag(GlobalSettings.tag_zombie))
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, effectParam, null);
            if (effect != null)
            {
                // Each hit gets an effect from the pool, and these lines set a stack limit of 10
                // and fixed damage of 3 on it, replacing whatever the pool supplied.
                effect.MaxStackLevel = 10;
                ((BattleEffectPoison)effect).fixedDamage = 3;
                // Delivered through ExecuteEvents, so every IEffectable on the hero's object
                // receives it.
                ExecuteEvents.Execute<IEffectable>(hero.MyGameObject, null, (x, y) => x.Add(effect, false));
            }
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        if (zombie.ZombieInstance != null && zombie.ZombieInstance.IsBoss == false)
        {
            // Bosses keep their full attack.
            zombie.ZombieInstance.GetAttribute(AttributeType.attack).AddModifier(attackModifier);
        }
    }

    #endregion Private methods
}

/*
 * Strengthens ranged non-boss zombies with extra health and raises the battle-wide counter damage
 * multiplier. StartTracking builds a health multiplier, subscribes to zombie activation and adds a
 * counter damage modifier to the BattleController. The activation handler applies the health
 * multiplier to qualifying zombies and copies the new value into MaxHP. StopTracking unsubscribes
 * from activation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeCounterAttackAugment : LevelChallengeMod
{
    #region Private fields

    AttributeModifier healthModifier;

    /// <summary>
    /// 0.3 gives a health factor of 1.3 and is shown as 30 in the condition text.
    /// </summary>
    float hpMod = 0.3f;
    /// <summary>
    /// 1.0 gives a counter damage factor of 2.0 and is shown as 100.
    /// </summary>
    float counterAttackMultiplier = 1.0f;
    #endregion Private fields

    #region Constructor

    public LevelChallengeCounterAttackAugment() : base()
    {
        type = Type.counterAttackAugment;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, hpMod * 100, counterAttackMultiplier * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        healthModifier = new AttributeModifier(1 + hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
        // The modifier is created inline, so no reference to it is kept.
        SingleInstance<BattleController>.Instance.CounterDamageMultiplier.AddModifier(new AttributeModifier(1 + counterAttackMultiplier, AttributeModifierAlgorithmType.LinearMultiplication));
    }

    public override void StopTracking()
    {
        base.StopTracking();

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #endregion Public methods

    #region Private methods

    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        // Only zombies carrying a BasicCharacterRangeAttack component qualify.
        if (zombie.ZombieInstance != null && zombie.ZombieInstance.IsBoss == false 
            && zombie.GetComponent<BasicCharacterRangeAttack>() != null)
        {
            zombie.ZombieInstance.GetAttribute(AttributeType.health).AddModifier(healthModifier);
            IHealth myHealth = zombie.GetComponent<IHealth>();
            if (myHealth != null)
            {
                // MaxHP is copied from the modified attribute; for example, base health 100
                // becomes 130.
                myHealth.MaxHP = zombie.ZombieInstance.GetAttribute(AttributeType.health).CurrentIntValue;
            }
        }
    }

    #endregion Private methods
}

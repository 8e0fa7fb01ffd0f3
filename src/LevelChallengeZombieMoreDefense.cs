/*
 * Gives non-boss zombies that activate during the challenge more defence but less health.
 * StartTracking builds an additive defence modifier and a health multiplier and subscribes to
 * activation. The handler applies both and copies the new health into MaxHP, and StopTracking
 * unsubscribes. GetCondition fills in both numbers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeZombieMoreDefense : LevelChallengeMod
{
    #region Private fields

    AttributeModifier defModifier;
    AttributeModifier healthModifier;

    /// <summary>
    /// Added flat to defence and shown as 10.
    /// </summary>
    float defMod = 10f;
    /// <summary>
    /// Health factor is 1 - 0.2 = 0.8, shown as 20.
    /// </summary>
    float hpMod = 0.2f;

    #endregion Private fields

    #region Constructor

    public LevelChallengeZombieMoreDefense() : base()
    {
        type = Type.zombieMoreDefense;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, defMod, hpMod * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        healthModifier = new AttributeModifier(1 - hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        defModifier = new AttributeModifier(defMod, AttributeModifierAlgorithmType.Addition);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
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
        if (zombie.ZombieInstance != null && zombie.ZombieInstance.IsBoss == false)
        {
            zombie.ZombieInstance.GetAttribute(AttributeType.defence).AddModifier(defModifier);
            zombie.ZombieInstance.GetAttribute(AttributeType.health).AddModifier(healthModifier);
            IHealth myHealth = zombie.GetComponent<IHealth>();
            if (myHealth != null)
            {
                // MaxHP follows the modified attribute; for example, base health 150 gives 120.
                myHealth.MaxHP = zombie.ZombieInstance.GetAttribute(AttributeType.health).CurrentIntValue;
            }
        }
    }

    #endregion Private methods
}

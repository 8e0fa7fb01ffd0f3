/*
 * Gives non-boss zombies that activate during the challenge life regeneration but less health.
 * StartTracking builds an additive regeneration modifier and a health multiplier and subscribes to
 * activation. The handler applies both and copies the new health into MaxHP, and StopTracking
 * unsubscribes. GetCondition fills in both numbers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeZombieLifeRegenerate : LevelChallengeMod
{
    #region Private fields

    AttributeModifier healthModifier;
    AttributeModifier lifeRegenModifier;

    /// <summary>
    /// Added flat to lifeRegenerate and shown as 100.
    /// </summary>
    int lifeRegenMod = 100;
    /// <summary>
    /// Health factor is 1 - 0.15 = 0.85, shown as 15.
    /// </summary>
    float hpMod = 0.15f;

    #endregion Private fields

    #region Constructor

    public LevelChallengeZombieLifeRegenerate() : base()
    {
        type = Type.zombieLifeRegenerate;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, hpMod * 100, lifeRegenMod);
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
        lifeRegenModifier = new AttributeModifier(lifeRegenMod, AttributeModifierAlgorithmType.Addition);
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
            zombie.ZombieInstance.GetAttribute(AttributeType.lifeRegenerate).AddModifier(lifeRegenModifier);
            zombie.ZombieInstance.GetAttribute(AttributeType.health).AddModifier(healthModifier);
            IHealth myHealth = zombie.GetComponent<IHealth>();
            if (myHealth != null)
            {
                // MaxHP follows the modified attribute; for example, health 200 becomes 170.
                myHealth.MaxHP = zombie.ZombieInstance.GetAttribute(AttributeType.health).CurrentIntValue;
            }
        }
    }

    #endregion Private methods
}

/*
 * Makes each zombie that activates during the challenge tougher against elemental damage and
 * weaker in defence. StartTracking builds two additive modifiers and subscribes to zombie
 * activation. The handler attaches the same two modifier objects to every activated zombie, and
 * StopTracking unsubscribes. GetCondition fills the description text with the two amounts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeAntiMage : LevelChallengeMod
{
    #region Private fields
    /// <summary>
    /// Added to each of the four elemental resistances and shown as 40 in the condition text.
    /// </summary>
    const int resistanceModifierAdder = 40;
    /// <summary>
    /// Added to defence; Mathf.Abs makes it appear as 10 in the condition text.
    /// </summary>
    const int defenseModifierAdder = -10;
    AttributeModifier resistanceModifier;
    AttributeModifier defenseModifier;
    #endregion Private fields

    #region Constructor

    public LevelChallengeAntiMage() : base()
    {
        type = Type.antimage;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            // Any exception falls back to the base text, for example a null description or one
            // with more placeholders than the two arguments.
            return string.Format(m_textData.description, resistanceModifierAdder, Mathf.Abs(defenseModifierAdder));
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        resistanceModifier = new AttributeModifier(resistanceModifierAdder, 
            AttributeModifierAlgorithmType.Addition);
        defenseModifier = new AttributeModifier(defenseModifierAdder,
            AttributeModifierAlgorithmType.Addition);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #endregion Public methods

    #region Private methods

    void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        try
        {
            // One modifier instance is shared across all four resistances and across every zombie.
            zombieLogic.ZombieInstance.GetAttribute(AttributeType.fireResistance).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute(AttributeType.iceResistance).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute(AttributeType.thunderResistance).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute(AttributeType.windResistance).AddModifier(resistanceModifier);
            zombieLogic.ZombieInstance.GetAttribute(AttributeType.defence).AddModifier(defenseModifier);
        }
        catch
        {
            // If one GetAttribute call throws, attributes already modified on that zombie keep
            // their modifier and the rest are skipped.
            Debug.LogErrorFormat("Failed to add element resistance modifier to zombie {0}", zombieLogic.name);
        }
    }

    #endregion Private methods
}

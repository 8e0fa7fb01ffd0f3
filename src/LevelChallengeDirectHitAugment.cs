/*
 * Raises damage from direct hits and lowers other damage dealt to zombies. It does this by adding
 * two multiplicative modifiers to the BattleController when tracking starts. GetCondition shows
 * both percentages.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeDirectHitAugment : LevelChallengeMod
{
    #region Private fields

    /// <summary>
    /// Gives a bull's-eye damage factor of 1.6 and is shown as 60.
    /// </summary>
    float directHitDamageMultiplier = 0.6f;
    /// <summary>
    /// Gives a factor of 0.7 on zombieDamageMultiplier and is shown as 30.
    /// </summary>
    float nonDirectHitDamageMultiplier = 0.3f;

    #endregion Private fields

    #region Constructor

    public LevelChallengeDirectHitAugment() : base()
    {
        type = Type.directHitAugment;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, directHitDamageMultiplier * 100, nonDirectHitDamageMultiplier * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        // Neither modifier is stored after it is added.
        SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.AddModifier(
            new AttributeModifier(1 + directHitDamageMultiplier, AttributeModifierAlgorithmType.LinearMultiplication));
        SingleInstance<BattleController>.Instance.zombieDamageMultiplier.AddModifier(
            new AttributeModifier(1 - nonDirectHitDamageMultiplier, AttributeModifierAlgorithmType.LinearMultiplication));
    }

    #endregion Public methods
}

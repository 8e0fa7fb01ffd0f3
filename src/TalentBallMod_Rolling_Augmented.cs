/*
 * Makes a rolling ball denser and deals the owner's attack as damage to each fainted target it
 * rolls over; Start adds the density multiplier, sets the ball modifier's
 * ignoreNormalBounceBallHitModifier flag and takes the damage value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Rolling_Augmented : TalentBallMod_Rolling {
    private float ballDensityModValue = 1.2f;
    private AttributeModifier ballDensityModifier;
    private CalculatedDamageData rollOverDamage;

    public TalentBallMod_Rolling_Augmented(Talent.SerializedData _data)
    {
        data = _data;

        // A param_1 that is not a number gives 1.5, not the field default of 1.2.
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ballDensityModValue))
        {
            ballDensityModValue = 1.5f;
        }
        ballDensityModifier = new AttributeModifier(ballDensityModValue, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public override string GetDescription()
    {
        return string.Format(base.GetDescription());
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        var physics = ballMod.MyBall.GetComponent<PinballPhysicalLogic>();
        physics.DensityAttribute.AddModifier(ballDensityModifier);
        ballMod.ignoreNormalBounceBallHitModifier = true;

        // Attack is read once and truncated, e.g. 25.9 deals 25 per roll-over.
        rollOverDamage.damage = (int)ballMod.GetOwner().GetAttribute(CharacterAttributeName.Attack).CurrentValue;
    }
    public override void RollOverFaintTarget(BallModifier_Rolling ballMod, GameObject target)
    {
        base.RollOverFaintTarget(ballMod, target);

        // The damage goes through ExecuteEvents, so every IOnAppyDamage component on the target
        // receives it.
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
        {
            x.OnApplyDamage(rollOverDamage, true);
        });
    }
}

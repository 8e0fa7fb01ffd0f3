/*
 * Freeze talent that makes the ball immune to ground surfaces while it runs, and lets chill
 * modifiers clear negative ground surfaces. Die undoes both on non-null modifiers.
 */
using UnityEngine;

public class TalentBallMod_Freeze_OozeKiller : TalentBallMod_Freeze {

    private float durationMultiplier = 1.5f;

    public TalentBallMod_Freeze_OozeKiller(Talent.SerializedData _data)
    {
        this.data = _data;

        float parsedMultiplier;
        // Parsing into a local keeps the 1.5 default when param_1 is not a number.
        if (float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsedMultiplier)) durationMultiplier = parsedMultiplier;
    }

    public override string GetDescription()
    {
        try
        {
            // Shown as a percentage: 1.5 becomes 150.
            return string.Format(base.GetDescription(), durationMultiplier * 100);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        // Expects a non-null modifier with a ball, since neither is checked here.
        ballMod.MyBall.immuneToGroundSurface = true;

        if (ballMod is BallModifier_Chill) {
            ((BallModifier_Chill)ballMod).canClearNegativeGroundSurface = true;
        }
    }

    public override void Die(BallModifier ballMod)
    {
        base.Die(ballMod);

        if (ballMod != null) {
            ballMod.MyBall.immuneToGroundSurface = false;

            if (ballMod is BallModifier_Chill) {
                ((BallModifier_Chill)ballMod).canClearNegativeGroundSurface = false;
            }
        }
    }

    public override void DecorateEffect(BattleEffectChill battleEffect)
    {
        base.DecorateEffect(battleEffect);

    }
}

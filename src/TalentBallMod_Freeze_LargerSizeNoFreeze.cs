/*
 * Freeze talent that gives the chilled ball physical damage without element relations, with a
 * scale from param_1 shown in its description. Start sets this up only for BallModifier_Chill, and
 * Die restores the ball's damage parameters.
 */
using UnityEngine;

public class TalentBallMod_Freeze_LargerSizeNoFreeze : TalentBallMod_Freeze {

    private DamageCalculator.Param damageParam;

    private float fx_frozen_scaleMultiplier = 3f;

    public TalentBallMod_Freeze_LargerSizeNoFreeze(Talent.SerializedData _data)
    {
        this.data = _data;
        damageParam = DamageCalculator.Param.Physic;
        damageParam.considerElementRelation = false;

        // TryParse writes 0 on failure, so the default of 3 is restored.
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fx_frozen_scaleMultiplier))
            fx_frozen_scaleMultiplier = 3f;
    }

    public override string GetDescription()
    {
        // Shown as a percentage: 1.5 becomes 150 in the {0} slot.
        var scale = fx_frozen_scaleMultiplier * 100;
        try
        {
            return string.Format(base.GetDescription(), scale);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        if (ballMod is BallModifier_Chill) {
            ballMod.ignoreNormalBounceBallHitModifier = true;
            if(ballMod.MyBall != null) {
                // The ball keeps this parameter set until Die resets it.
                ballMod.MyBall.damageParam = damageParam;
            }
        }
    }

    public override void Die(BallModifier ballMod)
    {
        base.Die(ballMod);

        if (ballMod != null && ballMod.MyBall != null) {
            // Die resets the ball for any non-null modifier, not only chill ones.
            ballMod.MyBall.damageParam = DamageCalculator.Param.None;
        }
    }

    public override void DecorateEffect(BattleEffectChill battleEffect)
    {
        base.DecorateEffect(battleEffect);

    }
}

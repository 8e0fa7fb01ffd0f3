/*
 * Fire talent that sets the stack modifier of the burn effect from param_1. It also parses two
 * multipliers from param_2 and param_3 and tints the fire effect.
 */
using UnityEngine;

public class TalentBallMod_Ignite_AugmentedBurn : TalentBallMod_Ignite {

    private int additionalStackLevel = 1;
    public float passedFireInitDegreeMultiplier = 1.3f;
    public float fireDamageTimerIntervalMultiplier = 0.75f;

    public TalentBallMod_Ignite_AugmentedBurn(Talent.SerializedData _data)
    {
        this.data = _data;

        // Each failed parse restores its default, because TryParse writes 0 on failure.
        if (!int.TryParse(data.param_1, out additionalStackLevel)) {
            additionalStackLevel = 1;
        }

        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out passedFireInitDegreeMultiplier)) {
            passedFireInitDegreeMultiplier = 1.3f;
        }

        if (!float.TryParse(data.param_3, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fireDamageTimerIntervalMultiplier)) {
            fireDamageTimerIntervalMultiplier = 0.75f;
        }

        fx_fire_overrideStartColor = new Color(1f, 0.2f, 0.6f);
    }

    public override string GetDescription()
    {
        // Without a "_d" text of its own, the raw description is formatted.
        return string.Format(base.GetDescription(), additionalStackLevel);
    }

    public override void DecorateEffect(BattleEffectBurn battleEffectBurn)
    {
        base.DecorateEffect(battleEffectBurn);

        // Assigns rather than adds: param_1 "2" gives a stackMod of 2.
        battleEffectBurn.stackMod = additionalStackLevel;
    }
}

/*
 * Fire talent that adds a blind effect to burns, using a degree parsed from param_1 (default 3),
 * and tints the fire effect blue.
 */
using UnityEngine;

public class TalentBallMod_Ignite_Blind : TalentBallMod_Ignite { 

	public float blindEffectMoveSpeedMultiplier;

    public TalentBallMod_Ignite_Blind(Talent.SerializedData _data)
    {
        this.data = _data;

        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out blindEffectMoveSpeedMultiplier))
            blindEffectMoveSpeedMultiplier = 3f;

        this.fx_fire_overrideStartColor = new Color(0.2f, 0.2f, 0.9f);
    }

    public override string GetDescription()
    {
        // Fills {0} with param_1 as written, not the parsed multiplier.
        return string.Format(base.GetDescription(), data.param_1);
    }

    public override void DecorateEffect(BattleEffectBurn battleEffectBurn)
    {
        base.DecorateEffect(battleEffectBurn);

        battleEffectBurn.appendBlindEffect = true;
        // The blind degree takes the parsed multiplier.
        battleEffectBurn.blindParam.SetDegree(this.blindEffectMoveSpeedMultiplier);
    }
}

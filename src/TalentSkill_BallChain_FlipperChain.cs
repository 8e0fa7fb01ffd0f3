/*
 * Talent that reads a damage multiplier from param_1 and switches on the flipper chain of a
 * ball-chain ultimate.
 */
using UnityEngine;

public class TalentSkill_BallChain_FlipperChain : TalentSkill {

	private float damageMultplierMod = 0.05f;

    public TalentSkill_BallChain_FlipperChain(Talent.SerializedData _data)
    {
        data = _data;
		// A failed parse leaves 0 in the out field, so the default is written back.
		if (!float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out damageMultplierMod)) {
			damageMultplierMod = 0.05f;
		}
    }

    public override string GetDescription()
    {
		try {
			// The base text is used as a format template, so 0.05 prints as 5. A malformed
			// template is returned as it is.
			return string.Format (base.GetDescription(), damageMultplierMod*100f);
		} catch (System.FormatException) {
			return base.GetDescription();
		}
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);
        if (skill is UltimateSkill_BallChain)
        {
            var bling = skill as UltimateSkill_BallChain;
            bling.enableFlipperChain = true;
        }
    }
}

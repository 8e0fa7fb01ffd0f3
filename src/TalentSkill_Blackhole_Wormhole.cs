/*
 * Talent holding a zombie swap ratio from param_1, 0.3 when parsing fails. The description shows
 * it as a percent, so 0.3 prints as 30.
 */
using UnityEngine;

public class TalentSkill_Blackhole_Wormhole : TalentSkill {

	public float swapZombieRatio = 0.3f;

	public TalentSkill_Blackhole_Wormhole(Talent.SerializedData _data)
    {
        data = _data;
		if (!float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out swapZombieRatio)) swapZombieRatio = 0.3f;
    }

    public override string GetDescription()
    {
		try {
			return string.Format (base.GetDescription(), swapZombieRatio*100f);
		} catch (System.FormatException) {
			return base.GetDescription();
		}
    }
}

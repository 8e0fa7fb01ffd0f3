/*
 * Balloon talent whose param_1 sets a bomb amount multiplier, 1.5 when parsing fails.
 */
using UnityEngine;

public class TalentSkill_Balloon_SelfExplosion : TalentSkill_Balloon {

    private float bombAmountMultiplier = 1.5f;

   public TalentSkill_Balloon_SelfExplosion(Talent.SerializedData _data)
    {
        this.data = _data;
		if (!float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bombAmountMultiplier)) bombAmountMultiplier = 1.5f;
	}

    public override string GetDescription()
    {
		try {
			// Shows the increase over the base amount, so 1.5 gives (1.5-1)*100 = 50.
			return string.Format (base.GetDescription(), (bombAmountMultiplier-1)*100f);
		} catch (System.FormatException) {
			return base.GetDescription ();
		}
    }
}

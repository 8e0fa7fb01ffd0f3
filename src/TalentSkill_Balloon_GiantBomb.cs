/*
 * Reads a bomb multiplier from the talent data and shows it as a percent bonus in the description.
 */
using UnityEngine;
using System;

public class TalentSkill_Balloon_GiantBomb : TalentSkill_Balloon 
{
	private float bombAmountMultiplier = 1.5f;
	public TalentSkill_Balloon_GiantBomb (Talent.SerializedData _data)
	{
		data = _data;
		// Parsing with the invariant culture reads decimal points the same in every locale, and
		// null or unparsable text falls back to 1.5.
		if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bombAmountMultiplier)) bombAmountMultiplier = 1.5f;
	}

	public override string GetDescription()
	{
		try{
			// For example, 1.5 gives 50; a format string that fails returns the unformatted base
			// text.
			return string.Format(base.GetDescription(), ((this.bombAmountMultiplier - 1f) * 100f));
		}
		catch(FormatException)
		{
			return base.GetDescription();
		}
	}
}

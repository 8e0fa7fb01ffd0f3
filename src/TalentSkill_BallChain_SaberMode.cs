/*
 * Talent that parses a saber radius and a rotate speed from param_1 and param_2. Either falls back
 * to 6 or 360 when it is not an invariant-culture float, and Init only calls the base.
 */
using UnityEngine;

public class TalentSkill_BallChain_SaberMode : TalentSkill {

	private float saberRadius = 6f;
	private float saberRotateSpeed = 360f;

	public TalentSkill_BallChain_SaberMode(Talent.SerializedData _data)
    {
        data = _data;
		if (!float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out saberRadius)) saberRadius = 6f;
		if (!float.TryParse (data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out saberRotateSpeed)) saberRotateSpeed = 360f;
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);
    }
}

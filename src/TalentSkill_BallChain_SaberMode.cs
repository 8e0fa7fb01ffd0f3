using UnityEngine;

public class TalentSkill_BallChain_SaberMode : TalentSkill {

	private float saberRadius = 6f;
	private float saberRotateSpeed = 360f;

	public TalentSkill_BallChain_SaberMode(Talent.SerializedData _data)
    {
        data = _data;
		// A failed parse leaves these at 0, not at their field defaults.
		float.TryParse (data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out saberRadius);
		float.TryParse (data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out saberRotateSpeed);
    }

    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);
    }
}

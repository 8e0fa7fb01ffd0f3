/*
 * Rehit talent that keeps its serialized data. Die returns at once on a null modifier, which is
 * what Clear passes, so base.Die is skipped then.
 */
using UnityEngine;

public class TalentBallMod_Rehit_AutoTrace : TalentBallMod_Rehit {

	public TalentBallMod_Rehit_AutoTrace(Talent.SerializedData _data)
    {
        this.data = _data;
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        if (ballMod is BallModifier_Rehit) {
        }
    }

    public override void Die(BallModifier ballMod)
    {
        if (ballMod == null) {
            return;
        }

        base.Die(ballMod);

        if (ballMod is BallModifier_Rehit) {
        }
    }
}

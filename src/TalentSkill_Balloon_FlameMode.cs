/*
 * Balloon talent that only stores its serialized data, and Init adds nothing to the base.
 */
using UnityEngine;

public class TalentSkill_Balloon_FlameMode : TalentSkill_Balloon {

    public TalentSkill_Balloon_FlameMode(Talent.SerializedData _data)
    {
        this.data = _data;
    }


    public override void Init(UltimateSkill skill)
    {
        base.Init(skill);
    }
}

/*
 * Base for balloon talents, with an empty DecorateBalloon hook to override.
 */
using UnityEngine;

public class TalentSkill_Balloon : TalentSkill {
    public TalentSkill_Balloon() : base() { }

    public virtual void DecorateBalloon(Balloon balloon)
    {

    }
}

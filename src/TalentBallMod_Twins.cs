/*
 * Base for twin-ball talents, with an empty hit hook for subclasses.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class TalentBallMod_Twins : TalentBallMod
{
    public virtual void HitTarget(BallModifier_Twin ballMod, GameObject target)
    {
    }
}

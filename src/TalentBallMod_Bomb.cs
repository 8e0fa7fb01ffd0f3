/*
 * Base for bomb talents; DecorateBomb is an empty hook for subclasses.
 */
using UnityEngine;
public class TalentBallMod_Bomb : TalentBallMod
{
    public virtual void DecorateBomb(GameObject bomb, GameObject target)
    {
    }
}

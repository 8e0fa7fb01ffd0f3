/*
 * Base for rehit talents, with HitTarget and DecorateDamage hooks that do nothing here.
 * DecorateDamage takes the damage by ref so overrides can change it.
 */
using UnityEngine;

public class TalentBallMod_Rehit : TalentBallMod {

	public TalentBallMod_Rehit() { }

    public virtual void HitTarget(GameObject target, BallModifier_Rehit ballMod)
    {
    }

    public virtual void DecorateDamage(BallModifier_Rehit ballMod, ref CalculatedDamageData damageData, Transform target)
    {
    }
}

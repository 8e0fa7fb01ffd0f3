/*
 * Forwards animation events to the spell caster found once in Awake on this object or a parent.
 */
using UnityEngine;

public class HeroPolarBearAnimCallback : HeroAnimCallback
{
    HeroPolarBearSpellCaster polarBear;

    void Awake()
    {
        polarBear = GetComponentInParent<HeroPolarBearSpellCaster>();
    }

    public void OnTakeBottle()
    {
        if (polarBear != null)
            polarBear.TakeBottle();
    }

    public void OnThrowBottle()
    {
        if (polarBear != null)
            polarBear.ThrowBottle();
    }

    public void OnJumpStart()
    {
        if (polarBear != null)
            polarBear.OnJumpStart();
    }
}

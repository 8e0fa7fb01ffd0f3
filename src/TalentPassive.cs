/*
 * Base for passive talents whose Start and End only switch isActivated; Clear calls End(null), so
 * overrides must accept a null hero.
 */
using UnityEngine;

public class TalentPassive : Talent
{
    
    public virtual void Start(Hero hero)
    {
        isActivated = true;
    }

    public virtual void End(Hero hero)
    {
        isActivated = false;
    }

    public override void Clear()
    {
        base.Clear();
        End(null);
    }
}

/*
 * While active, turns on the effect_shock_appendDamage keyword in the shared KeywordPool, and End
 * turns it off. It reads no settings from its data.
 */
using UnityEngine;

public class TalentPassive_AugmentedShockEffect : TalentPassive
{
    public TalentPassive_AugmentedShockEffect(Talent.SerializedData _data)
    {
        this.data = _data;
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        Singleton<KeywordPool>.Instance.SetKeyword("effect_shock_appendDamage", true);
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        Singleton<KeywordPool>.Instance.SetKeyword("effect_shock_appendDamage", false);
    }
}

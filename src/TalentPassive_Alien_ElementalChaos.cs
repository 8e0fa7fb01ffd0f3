/*
 * While active, sets the static BattleEffectAntigravity.talentElementalChaos flag, and End clears
 * it. The duration read from param_1 (default 5) is static, so the last constructed instance sets
 * it for all.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Alien_ElementalChaos : TalentPassive
{
    public static float duration = 5;

    public TalentPassive_Alien_ElementalChaos(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration))
        {
            duration = 5;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        BattleEffectAntigravity.talentElementalChaos = true;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        BattleEffectAntigravity.talentElementalChaos = false;
    }
}

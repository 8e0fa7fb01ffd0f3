/*
 * Reads a battle effect name from param_1 and a speed change amount from param_2, falling back to
 * BattleEffectName.none and 1 when either fails to parse, and defines no other behavior.
 */
using UnityEngine;

public class TalentPassive_AccelerateBallMaxSpeed_BattleEffect : TalentPassive
{
    public BattleEffectName battleEffectName;
    public float speedChangeAmount = 1;

    public TalentPassive_AccelerateBallMaxSpeed_BattleEffect(Talent.SerializedData _data)
    {
        data = _data;
        if (!EnumExtensions.TryParseEnum<BattleEffectName>(battleEffectName, data.param_1, out battleEffectName))
        {
            battleEffectName = BattleEffectName.none;
        }

        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out speedChangeAmount))
        {
            speedChangeAmount = 1;
        }
    }
}

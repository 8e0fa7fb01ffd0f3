/*
 * Fire talent that marks the target to ignore zombie effects and asks its effect handlers to
 * remove zombie-sent effects. It parses durationMod from param_1 for the description.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Ignite_Curse : TalentBallMod_Ignite {

    public float durationMod = 5f;

    public TalentBallMod_Ignite_Curse(Talent.SerializedData _data)
    {
        this.data = _data;
        fx_fire_overrideStartColor = new Color(0.2f, 0.2f, 0.9f);

        float parsedDuration;
        // Parsing into a local keeps the default of 5 when param_1 is not a number.
        if (float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsedDuration)) durationMod = parsedDuration;
    }


    public override string GetDescription()
    {
        try
        {
            // A bad format string falls back to the base description. Without a text of its own the
            // raw description is formatted.
            return string.Format(base.GetDescription(), durationMod);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void DecorateTarget(EffectableObject targetEffectable)
    {
        base.DecorateTarget(targetEffectable);

        targetEffectable.IgnoreToZombieEffect = true;

        // Sends to every IEffectable handler on the target's GameObject with no event data.
        ExecuteEvents.Execute<IEffectable>(targetEffectable.gameObject, null, (x, y) => {
            x.KillAll((e) => {
                // True only for effects whose Sender is non-null and a zombie.
                return !(e.Sender == null || !e.Sender.IsZombie);
            });
        });
    }

    public override void DecorateEffect(BattleEffectBurn battleEffectBurn)
    {
        base.DecorateEffect(battleEffectBurn);

    }
}

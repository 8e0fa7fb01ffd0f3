/*
 * Bomb talent that reads an extra delay time from param_1, using 2 when it is not an integer, and
 * puts it into its localized description; its lifecycle methods pass to the base.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class TalentBallMod_Bomb_TriggeredByBall : TalentBallMod_Bomb
{
    public int additionalDelayTime = 2;
    public TalentBallMod_Bomb_TriggeredByBall(Talent.SerializedData _data)
    {
        data = _data;
        if (!int.TryParse(data.param_1, out additionalDelayTime))
        {
            additionalDelayTime = 2;
        }

    }
    public override string GetDescription()
    {
        try
        {
            // A template that refers to more than the one argument throws FormatException, which
            // falls back to the base description.
            return string.Format(base.GetDescription(), additionalDelayTime);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);
    }
    public override void Die(BallModifier ballMod)
    {
        base.Die(ballMod);
    }
}

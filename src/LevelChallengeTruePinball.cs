/*
 * Sets up a classic pinball layout. While tracking, the direction indicator is hidden, and both
 * flippers are moved to local x 2.85, narrowed to x scale 0.85 and stripped of their midline kick.
 * StopTracking turns the indicator back on.
 */
using UnityEngine;

public class LevelChallengeTruePinball : LevelChallengeMod
{
    AttributeModifier hero_hp_mod;

    public LevelChallengeTruePinball()
    {
        type = Type.truePinball;
    }

    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = false;

        SetFlipper(SingleInstance<BattleController>.Instance.Ship.leftFlipper);
        SetFlipper(SingleInstance<BattleController>.Instance.Ship.rightFlipper);
    }

    public override void StopTracking()
    {
        base.StopTracking();

        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = true;
    }

    void SetFlipper(FlipperPhysicalLogic flipper)
    {
        var pos = flipper.transform.localPosition;
        pos.x = 2.85f;
        flipper.transform.localPosition = pos;

        var scale = flipper.transform.localScale;
        scale.x = 0.85f;
        flipper.transform.localScale = scale;

        flipper.enableMidlineKick = false;
    }
}

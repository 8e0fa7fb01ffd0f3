/*
 * Lets the ball move vertically and bounce. Tracking unlocks the pinball's vertical position
 * constraint, adds a bounce force, halves the z-axis force multiplier and doubles the maximum
 * velocity multiplier on the battle controller. StopTracking turns both flags off and sets both
 * multipliers back to 1.
 */
using UnityEngine;

public class LevelChallengeBouncyBall : LevelChallengeSpecialMode
{
    public LevelChallengeBouncyBall()
    {
        type = Type.bouncyBall;
    }

    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints = true;
        SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier = 0.5f;
        SingleInstance<BattleController>.Instance.addBounceForceToPinball = true;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 2f;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        SingleInstance<BattleController>.Instance.unlockPinballVerticalPositionConstraints = false;
        SingleInstance<BattleController>.Instance.addBounceForceToPinball = false;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1f;
        SingleInstance<BattleController>.Instance.pinballZAxisForceMultiplier = 1f;
    }
}

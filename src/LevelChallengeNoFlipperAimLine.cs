/// <summary>
/// Turns off the pinball direction indicator when tracking starts; this class never turns it back
/// on.
/// </summary>
public class LevelChallengeNoFlipperAimLine : LevelChallengeMod {
    public LevelChallengeNoFlipperAimLine() {
        this.type = LevelChallenge.Type.noFlipperAimLine;
    }

    public override void StartTracking() {
        base.StartTracking();
        SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator = false;
    }
}

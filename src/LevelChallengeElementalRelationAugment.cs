/// <summary>
/// Raises the battle controller's extra elemental relation effect by 0.5 while the challenge runs
/// and shows it as a percentage in the condition text.
/// </summary>
public class LevelChallengeElementalRelationAugment : LevelChallengeMod {
    private float elementEffectMod = 0.5f;

    public LevelChallengeElementalRelationAugment() {
        this.type = LevelChallenge.Type.elementalRelationAugment;
    }

    public override string GetCondition() {
        try {
            // 0.5 is shown as 50; the bare catch also covers a missing text entry, where the base
            // method returns an empty string.
            return string.Format(this.m_textData.description, this.elementEffectMod * 100f);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        SingleInstance<BattleController>.Instance.extraElementalRelationEffect += this.elementEffectMod;
    }

    public override void StopTracking() {
        base.StopTracking();
        // Resets to 0 rather than subtracting, so any other additions to this value are cleared
        // too.
        SingleInstance<BattleController>.Instance.extraElementalRelationEffect = 0f;
    }
}

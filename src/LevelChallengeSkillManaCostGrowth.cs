/// <summary>
/// Raises an ultimate skill's energy cost each time the skill begins, for as long as the challenge
/// is tracked.
/// </summary>
public class LevelChallengeSkillManaCostGrowth : LevelChallengeMod {
    protected int manaCostGrowth = 2;

    public LevelChallengeSkillManaCostGrowth() {
        this.type = LevelChallenge.Type.skillManaCostGrowth;
    }

    public override string GetCondition() {
        try {
            return string.Format(this.m_textData.description, this.manaCostGrowth);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        UltimateSkill.OnSkillBegan += this.UltimateSkill_OnSkillBegan;
    }

    public override void StopTracking() {
        base.StopTracking();
        UltimateSkill.OnSkillBegan -= this.UltimateSkill_OnSkillBegan;
    }

    private void UltimateSkill_OnSkillBegan(UltimateSkill skill) {
        // A new modifier of manaCostGrowth, 2 by default, is added on every cast and never removed
        // here, so the cost keeps climbing with each use.
        AttributeModifier modifier = new AttributeModifier(this.manaCostGrowth, AttributeModifierAlgorithmType.Addition);
        skill.EnergyCostAttribute.AddModifier(modifier);
        // Refreshes the skill button with the cost after the modifier is added.
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetEnergy(skill.EnergyCost);
    }
}

/// <summary>
/// Applies an attack interval modifier to each non-boss zombie activated while the challenge is
/// tracked.
/// </summary>
public class LevelChallengeZombieAttackFaster : LevelChallengeMod {
    private AttributeModifier attackIntervalModifier;

    private float attackIntervalMod = 0.5f;

    public LevelChallengeZombieAttackFaster() {
        this.type = LevelChallenge.Type.zombieAttackFaster;
    }

    public override string GetCondition() {
        try {
            // 0.5 is shown as 50; a missing text entry falls through to the base method.
            return string.Format(this.m_textData.description, this.attackIntervalMod * 100f);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        // One modifier instance is shared by every affected zombie; zombies activated before this
        // subscription are not changed.
        this.attackIntervalModifier = new AttributeModifier(this.attackIntervalMod, AttributeModifierAlgorithmType.LinearMultiplication);
        ZombieLogic.OnZombieActivated += this.ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= this.ZombieLogic_OnZombieActivated;
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie) {
        // Bosses and zombies without an instance keep their normal interval.
        if (zombie.ZombieInstance != null && !zombie.ZombieInstance.IsBoss) {
            zombie.ZombieInstance.GetAttribute(AttributeType.AttackInterval).AddModifier(this.attackIntervalModifier);
        }
    }
}

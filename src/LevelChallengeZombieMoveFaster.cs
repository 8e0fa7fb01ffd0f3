/// <summary>
/// Gives each non-boss zombie activated during tracking a speed bonus and a health modifier; the
/// condition text reports only the health change.
/// </summary>
public class LevelChallengeZombieMoveFaster : LevelChallengeMod {
    private AttributeModifier healthModifier;

    private AttributeModifier moveSpeedModifier;

    private float hpMod = 0.1f;

    private float moveSpeedmod = 0.5f;

    public LevelChallengeZombieMoveFaster() {
        this.type = LevelChallenge.Type.zombieMoveFaster;
    }

    public override string GetCondition() {
        try {
            // hpMod of 0.1 is shown as 10.
            return string.Format(this.m_textData.description, this.hpMod * 100f);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        // The health factor is 1 minus hpMod, 0.9 by default; speed gets an addition of 0.5.
        this.healthModifier = new AttributeModifier(1f - this.hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        this.moveSpeedModifier = new AttributeModifier(this.moveSpeedmod, AttributeModifierAlgorithmType.Addition);
        ZombieLogic.OnZombieActivated += this.ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= this.ZombieLogic_OnZombieActivated;
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie) {
        if (zombie.ZombieInstance != null && !zombie.ZombieInstance.IsBoss) {
            zombie.ZombieInstance.GetAttribute(AttributeType.Speed).AddModifier(this.moveSpeedModifier);
            zombie.ZombieInstance.GetAttribute(AttributeType.health).AddModifier(this.healthModifier);
            // Copies the modified health attribute into the health component's maximum so the two
            // agree; zombies without an IHealth component keep their old maximum.
            IHealth component = zombie.GetComponent<IHealth>();
            if (component != null) {
                component.MaxHP = zombie.ZombieInstance.GetAttribute(AttributeType.health).CurrentIntValue;
            }
        }
    }
}

/*
 * Fails as soon as anything on the character layer dies and otherwise succeeds when the battle
 * ends. StartTracking hooks the static death event, the handler fails the challenge and unhooks
 * itself on the first such death, and StopTracking decides a still-running challenge at the end. A
 * lost battle forces failure.
 */
using System;

public class LevelChallengeNoHumanDie : LevelChallenge {
    public LevelChallengeNoHumanDie() {
        this.type = LevelChallenge.Type.noHumanDie;
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        try {
            return string.Format(this.m_textData.description, new object[0]);
        } catch (FormatException) {
            return this.m_textData.description;
        }
    }

    /// <summary>
    /// Reads no parameters; the base call is the only setup.
    /// </summary>
    public override bool SetCondition(LevelChallengeData data) {
        base.SetCondition(data);
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        // Enemy deaths are ignored; the first death on the character layer settles the challenge.
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.characterLayer)) {
            this.Fail();
            this.StopTracking();
        }
    }

    public override void StopTracking() {
        DamagableLogic.OnDamagableObjectDie -= this.DamagableZombieLogic_OnDamagableObjectDie;
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win) {
            this.state = LevelChallenge.State.failed;
        } else if (this.state == LevelChallenge.State.running) {
            // Still running here means no character died, so CheckResult is true unless the state
            // is already failed.
            if (this.CheckResult()) {
                this.Succeed();
            } else {
                this.Fail();
            }
        }
    }

    public override string GetProgressInfo() {
        switch (this.state) {
            case LevelChallenge.State.running:
                // Formatting with no arguments passes a template without placeholders through
                // unchanged.
                return string.Format(this.generalText_Running, new object[0]);
            case LevelChallenge.State.completedOnce:
                return string.Empty;
            case LevelChallenge.State.success:
                return this.generalText_Success;
            case LevelChallenge.State.failed:
                return this.generalText_Failed;
        }
        return string.Empty;
    }

    protected override bool CheckResult() {
        return this.state != LevelChallenge.State.failed;
    }
}

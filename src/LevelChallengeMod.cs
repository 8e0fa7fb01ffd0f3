/// <summary>
/// Base for challenges that change battle rules instead of counting events. The challenge runs from
/// StartTracking and, at StopTracking, succeeds unless the battle was lost or the state was already
/// failed. CheckResult is true for any state except failed, so a challenge still running when the
/// battle ends in a win always succeeds. Subclasses set their own type and add or remove their rule
/// changes around the base start and stop calls.
/// </summary>
public class LevelChallengeMod : LevelChallenge {
    public LevelChallengeMod() {
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        // No arguments are supplied; a description with format placeholders is shown as written.
        try {
            return string.Format(this.m_textData.description, new object[0]);
        } catch (System.FormatException) {
            return this.m_textData.description;
        }
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
    }

    public override void StopTracking() {
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win) {
            this.state = LevelChallenge.State.failed;
        } else if (this.state == LevelChallenge.State.running) {
            if (this.CheckResult()) {
                this.Succeed();
            } else {
                this.Fail();
            }
        }
    }

    /// <summary>
    /// Shows fixed texts only, since there is no counter to report.
    /// </summary>
    public override string GetProgressInfo() {
        switch (this.state) {
            case LevelChallenge.State.running:
                return this.generalText_Running;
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

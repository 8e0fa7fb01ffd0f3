/*
 * Counts direct shots reported by the pinball hit event and marks the challenge successful once
 * the count reaches a configured threshold. SetCondition reads the threshold before play,
 * StartTracking subscribes to the static hit event, and the handler increments the counter and
 * ends tracking early on success. StopTracking removes the subscription and, if the challenge is
 * still running at that point, settles it as success or failure; a lost battle forces failure
 * instead. GetProgressInfo and GetProgress read the same count and threshold for display.
 */
using System;
using UnityEngine;

public class LevelChallengeBullsEyeAmount : LevelChallenge {
    private int count;

    /// <summary>
    /// Default of 15 direct hits, used when SetCondition is never called or its parameter fails to
    /// parse.
    /// </summary>
    private int threshold = 15;

    public LevelChallengeBullsEyeAmount() {
        this.type = LevelChallenge.Type.bullsEyeAmount;
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        try {
            return string.Format(this.m_textData.description, this.threshold);
        } catch (FormatException) {
            return this.m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data) {
        base.SetCondition(data);
        // TryParse writes 0 into threshold when it fails, so the default has to be put back
        // explicitly below; the method still returns true, so the challenge stays usable.
        if (!int.TryParse(data.param1, out this.threshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", new object[] {
                data.type.ToString()
            });
            this.threshold = 15;
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        PinballGameLogic.OnBallHitObject += this.PinballGameLogic_OnBallHitObject;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
        // Only direct shots count; the target and hit position are ignored, so every direct hit on
        // any object adds one.
        if (isDirectShoot) {
            this.count++;
            if (this.CheckResult()) {
                this.Succeed();
                // Removes the event subscription so later hits stop counting.
                this.StopTracking();
            }
        }
    }

    public override void StopTracking() {
        PinballGameLogic.OnBallHitObject -= this.PinballGameLogic_OnBallHitObject;
        // A finished, lost battle sets failed directly without calling Fail; otherwise only a
        // challenge still running is decided here, and one already settled by the handler is left
        // alone.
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

    public override string GetProgressInfo() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        switch (this.state) {
            case LevelChallenge.State.running:
            case LevelChallenge.State.failed:
                try {
                    return string.Format(this.m_textData.progress, this.count, this.threshold);
                } catch (FormatException) {
                    if (this.state == LevelChallenge.State.running) {
                        return this.generalText_Running;
                    }
                    return this.generalText_Failed;
                }
            case LevelChallenge.State.completedOnce:
                return string.Empty;
            case LevelChallenge.State.success:
                return this.generalText_Success;
        }
        return string.Empty;
    }

    public override float GetProgress() {
        if (this.state == LevelChallenge.State.completedOnce || this.state == LevelChallenge.State.notStarted) {
            return 0f;
        }
        // Example: 6 hits of 15 gives 0.4; 20 hits clamps to 1.
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

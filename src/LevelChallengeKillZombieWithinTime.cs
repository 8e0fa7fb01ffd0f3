/*
 * Tracks a streak of enemy kills that must all fall inside a time window opened by the streak's
 * first kill, succeeding when a streak reaches the threshold. SetCondition reads the threshold
 * from the first parameter and the window length from the second. The death handler compares the
 * game clock with the streak's start time and either extends the streak or starts a new one.
 * StopTracking unhooks the event and settles a still-running challenge, and a lost battle forces
 * failure.
 */
using System;
using UnityEngine;

public class LevelChallengeKillZombieWithinTime : LevelChallenge {
    private int count;

    /// <summary>
    /// Game time at which the current streak began; only a new streak moves it, so the window is
    /// not extended by each kill.
    /// </summary>
    private float lastCountTime;

    private int threshold = 10;

    /// <summary>
    /// Window length compared against differences of Time.time; defaults to 5.
    /// </summary>
    private int time = 5;

    public LevelChallengeKillZombieWithinTime() {
        this.type = LevelChallenge.Type.killZombieWithinTime;
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        try {
            return string.Format(this.m_textData.description, this.threshold, this.time);
        } catch (FormatException) {
            return this.m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data) {
        base.SetCondition(data);
        if (!int.TryParse(data.param1, out this.threshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", new object[] {
                data.type.ToString()
            });
            this.threshold = 10;
        }
        if (!int.TryParse(data.param2, out this.time)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", new object[] {
                data.type.ToString()
            });
            this.time = 5;
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            // Example: window 5, streak started at 10.0; kills at 12 and 14.9 extend it, while a
            // kill at 15.5 starts a new streak with count 1 and start time 15.5.
            if (Time.time - this.lastCountTime > this.time) {
                this.lastCountTime = Time.time;
                // A new streak counts this kill as its first, and only the extending branch below
                // checks for success.
                this.count = 1;
            } else {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
                    // Unsubscribes so no further kills change the count after success.
                    this.StopTracking();
                }
            }
        }
    }

    public override void StopTracking() {
        DamagableLogic.OnDamagableObjectDie -= this.DamagableZombieLogic_OnDamagableObjectDie;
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
                    // Shows the current streak, which can drop back to 1 when a window expires.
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
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

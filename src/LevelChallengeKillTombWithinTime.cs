/*
 * Counts tombs on the enemy layer that are destroyed while their lifetime is still at or below a
 * time limit, succeeding once enough of them fall. SetCondition reads two settings, the time limit
 * from the first parameter and the required number from the second, each with its own default.
 * StartTracking hooks the static death event, the handler filters and counts, and StopTracking
 * unhooks it and settles a still-running challenge; a lost battle forces failure.
 */
using System;
using UnityEngine;

public class LevelChallengeKillTombWithinTime : LevelChallenge {
    private int count;

    /// <summary>
    /// Largest lifetime a tomb may have when destroyed and still count; defaults to 10.
    /// </summary>
    private int timeThreshold = 10;

    /// <summary>
    /// Tombs required; defaults to 1, so a single qualifying tomb is enough.
    /// </summary>
    private int amountThreshold = 1;

    public LevelChallengeKillTombWithinTime() {
        this.type = LevelChallenge.Type.killTombWithinTime;
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        try {
            // The amount goes into placeholder {0} and the time limit into {1}, the reverse of the
            // parameter order.
            return string.Format(this.m_textData.description, this.amountThreshold, this.timeThreshold);
        } catch (FormatException) {
            return this.m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data) {
        base.SetCondition(data);
        // Each TryParse writes 0 on failure, so each default is restored separately; one bad
        // parameter does not affect the other.
        if (!int.TryParse(data.param1, out this.timeThreshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", new object[] {
                data.type.ToString()
            });
            this.timeThreshold = 10;
        }
        if (!int.TryParse(data.param2, out this.amountThreshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", new object[] {
                data.type.ToString()
            });
            this.amountThreshold = 1;
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            TombLogic component = damagable.GetComponent<TombLogic>();
            // Example: with a limit of 10, a tomb destroyed at lifetime 8 counts and one at 12
            // does not; enemies without a tomb component are skipped.
            if (component != null && component.LifeTime <= this.timeThreshold) {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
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
                    // Progress compares the count with the amount needed, not with the time limit.
                    return string.Format(this.m_textData.progress, this.count, this.amountThreshold);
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
        return Mathf.Clamp01((float)this.count / this.amountThreshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.amountThreshold;
    }
}

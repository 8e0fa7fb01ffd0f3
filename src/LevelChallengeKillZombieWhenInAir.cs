/*
 * Counts enemies killed while airborne and succeeds once the count reaches the threshold.
 * SetCondition reads the threshold from the first parameter with a default, StartTracking hooks
 * the static death event, and the handler checks each enemy's airborne flag at the moment of
 * death. StopTracking unhooks the event and settles a still-running challenge at the end, forcing
 * failure on a lost battle.
 */
using System;
using UnityEngine;

public class LevelChallengeKillZombieWhenInAir : LevelChallenge {
    /// <summary>
    /// Airborne kills needed; defaults to 10 when parsing fails.
    /// </summary>
    private int threshold;

    private int count;

    public LevelChallengeKillZombieWhenInAir() {
        this.type = LevelChallenge.Type.killZombieWhenInAir;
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
        // TryParse sets threshold to 0 on failure, so 10 is assigned back; the method returns true
        // either way.
        if (!int.TryParse(data.param1, out this.threshold)) {
            this.threshold = 10;
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", new object[] {
                data.type.ToString()
            });
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            ZombieLogic component = damagable.GetComponent<ZombieLogic>();
            // The flag is read as the death is reported; enemies without ZombieLogic or on the
            // ground are not counted.
            if (component != null && component.isInTheAir) {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
                    // Unsubscribes so later kills do not add to the finished count.
                    this.StopTracking();
                }
            }
        }
    }

    public override void StopTracking() {
        DamagableLogic.OnDamagableObjectDie -= this.DamagableZombieLogic_OnDamagableObjectDie;
        // A lost battle sets failure directly; a challenge already settled earlier is not checked
        // again.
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
                    // Falls back to the generic running or failed text when the progress template
                    // needs more than two values.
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
        // Example: 5 of 10 airborne kills gives 0.5.
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

/*
 * Counts enemy deaths of equipment-carrying warriors whose first piece of equipment is no longer
 * in the equipped state, succeeding once the count reaches the threshold. The threshold comes from
 * the first parameter in SetCondition, StartTracking hooks the static death event, and each
 * qualifying death bumps the counter and may end tracking early. StopTracking unhooks the event
 * and settles a still-running challenge at the end, forcing failure on a lost battle.
 */
using System;
using UnityEngine;

public class LevelChallengeKillShieldZombieWithNoShield : LevelChallenge {
    /// <summary>
    /// Qualifying kills needed; defaults to 10 when parsing fails.
    /// </summary>
    private int threshold;

    private int count;

    public LevelChallengeKillShieldZombieWithNoShield() {
        this.type = LevelChallenge.Type.killShieldZombieWithNoShield;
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
        // TryParse outputs 0 on failure, so 10 is restored afterwards and the method still reports
        // success.
        if (!int.TryParse(data.param1, out this.threshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", new object[] {
                data.type.ToString()
            });
            this.threshold = 10;
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            ZombieWarriorEquipmentLogic component = damagable.GetComponent<ZombieWarriorEquipmentLogic>();
            // Only the first equipment entry is checked; an empty list or a missing equipment
            // component means the kill does not count, and any state other than Equipped
            // qualifies.
            if (component != null && component.Equipoments.Count > 0 && component.Equipoments[0].State != EquipmentState.Equipped) {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
                    // Drops the subscription so kills after success are not counted.
                    this.StopTracking();
                }
            }
        }
    }

    public override void StopTracking() {
        DamagableLogic.OnDamagableObjectDie -= this.DamagableZombieLogic_OnDamagableObjectDie;
        // A lost battle marks failure even if the count was met; otherwise only a challenge still
        // running is decided by CheckResult.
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
        // Example: 4 of 10 kills shows 0.4; the count never drives the value above 1.
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

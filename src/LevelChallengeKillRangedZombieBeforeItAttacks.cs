/*
 * Counts enemy deaths of ranged attackers that had made no attack yet and succeeds once that count
 * reaches the threshold. SetCondition fills the threshold from the first parameter, StartTracking
 * subscribes to the static death event, and the handler filters and counts each death.
 * StopTracking unsubscribes and settles a challenge still running at battle end, while a lost
 * battle forces failure.
 */
using System;
using UnityEngine;

public class LevelChallengeKillRangedZombieBeforeItAttacks : LevelChallenge {
    /// <summary>
    /// Number of qualifying kills needed; falls back to 15 when the parameter cannot be parsed.
    /// </summary>
    private int threshold;

    private int count;

    public LevelChallengeKillRangedZombieBeforeItAttacks() {
        this.type = LevelChallenge.Type.killRangedZombieBeforeItAttacks;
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
        // A failed TryParse leaves 0 in threshold, which is why the fallback assignment is needed;
        // a parse failure still returns true.
        if (!int.TryParse(data.param1, out this.threshold)) {
            this.threshold = 15;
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
        // Only objects on the enemy layer count; deaths of anything else are ignored before any
        // component lookup.
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            BasicCharacterRangeAttack component = damagable.GetComponent<BasicCharacterRangeAttack>();
            // A dying enemy qualifies only if it has a ranged attack component whose attack amount
            // is zero or less; enemies without that component never count.
            if (component != null && component.AttackAmount <= 0) {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
                    // Unsubscribes right away so no further deaths are counted after success.
                    this.StopTracking();
                }
            }
        }
    }

    public override void StopTracking() {
        DamagableLogic.OnDamagableObjectDie -= this.DamagableZombieLogic_OnDamagableObjectDie;
        // A lost battle overrides any count; a challenge already settled by the handler is not
        // re-evaluated.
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
        // Example: 3 of 15 kills gives 0.2.
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

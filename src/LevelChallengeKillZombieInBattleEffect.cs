/*
 * Counts enemies that die while carrying a chosen battle effect and succeeds once the count
 * reaches the threshold. SetCondition reads the effect from the first parameter and the threshold
 * from the second and, unlike its sibling challenges, returns false without defaults when either
 * fails. The condition text names the effect through a localized lookup, StartTracking hooks the
 * static death event, and StopTracking unhooks it and settles a still-running challenge; a lost
 * battle forces failure.
 */
using System;
using UnityEngine;

public class LevelChallengeKillZombieInBattleEffect : LevelChallenge {
    private int threshold;
    /// <summary>
    /// Effect a dying enemy must carry; None makes every enemy with an effect component count.
    /// </summary>
    private BattleEffectName battleEffectName;

    private int count;

    public LevelChallengeKillZombieInBattleEffect() {
        this.type = LevelChallenge.Type.killZombieInBattleEffect;
    }

    public override string GetCondition() {
        if (this.m_textData == null) {
            return string.Empty;
        }
        try {
            // Looks up a localized name under the key made of "be_" plus the enum name; when no
            // entry exists, the raw key itself is shown.
            string s = "be_" + this.battleEffectName.ToString();
            string text;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(s, out text)) {
                s = text;
            }
            // The threshold fills {0} and the effect name fills {1}.
            return string.Format(this.m_textData.description, this.threshold, s);
        } catch (FormatException) {
            return this.m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data) {
        base.SetCondition(data);
        // Passes the current field value along with the text; if parsing fails, the method returns
        // false at once and the threshold is not read.
        if (!EnumExtensions.TryParseEnum<BattleEffectName>(this.battleEffectName, data.param1, out this.battleEffectName)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing effect name from param_2.", new object[] {
                data.type.ToString()
            });
            return false;
        }
        // Reached only when the effect parsed; a failed threshold parse leaves 0 in threshold and
        // returns false.
        if (!int.TryParse(data.param2, out this.threshold)) {
            Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", new object[] {
                data.type.ToString()
            });
            return false;
        }
        return true;
    }

    public override void StartTracking() {
        this.state = LevelChallenge.State.running;
        DamagableLogic.OnDamagableObjectDie += this.DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable) {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer)) {
            IEffectable component = damagable.GetComponent<IEffectable>();
            // Enemies without an IEffectable component never count, even when the effect is None.
            if (component != null && (component.ContainsEffect(this.battleEffectName) || this.battleEffectName == BattleEffectName.None)) {
                this.count++;
                if (this.CheckResult()) {
                    this.Succeed();
                    // Stops listening once the goal is met so further deaths are not counted.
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
        // Example: 2 of 8 kills gives 0.25.
        return Mathf.Clamp01((float)this.count / this.threshold);
    }

    protected override bool CheckResult() {
        return this.count >= this.threshold;
    }
}

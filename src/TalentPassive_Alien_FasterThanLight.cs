/*
 * Counts combo events while the talent is active and, every comboThreshold combos, raises the
 * battle's bounce strength and pinball max velocity multipliers to ballVelocityMultiplier for
 * duration seconds of real time. Start subscribes the combo handler to ComboManager, and End
 * unsubscribes it and puts both multipliers back to 1. The boost runs as a coroutine on the
 * BattleController, not on this object. The shared slowMotionTimer links the handler and the
 * coroutine: the handler only starts a new coroutine once the timer has run out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TalentPassive_Alien_FasterThanLight : TalentPassive
{
    private float slowMotionTimer;
    private int count;
    private int comboThreshold = 20;
    private float ballVelocityMultiplier = 2f;
    private float duration = 8f;

    public TalentPassive_Alien_FasterThanLight(Talent.SerializedData _data) : base()
    {
        this.data = _data;

        // Each parameter falls back to its default when its config string does not parse, e.g. an
        // empty param_1 keeps the threshold at 20.
        if (!int.TryParse(this.data.param_1, out this.comboThreshold))
        {
            this.comboThreshold = 20;
        }
        if (!float.TryParse(this.data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.ballVelocityMultiplier))
        {
            this.ballVelocityMultiplier = 2f;
        }
        if (!float.TryParse(this.data.param_3, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.duration))
        {
            this.duration = 8f;
        }
    }

    public override void Start(Hero hero)
    {
        if (this.isActivated)
        {
            return;
        }

        base.Start(hero);

        this.count = 0;

        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), this.comboThreshold, this.duration);
        } 
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    IEnumerator SlowMotionCoroutine()
    {
        this.slowMotionTimer = this.duration;
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = this.ballVelocityMultiplier;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = this.ballVelocityMultiplier;

        // Finds the position in the hero sequence of the hero whose AbsoluteID is 10008. The
        // dialog is addressed by that index and is skipped when the hero is absent.
        int id = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindIndex(h => (h.AbsoluteID == 10008));
        if (id > -1)
        {
            Singleton<DialogManager>.Instance.HeroIconFastDialog(id, Singleton<TextDatabase>.Instance.uielementData.special_dialog_ftl, 0.2f, 999f);
        }
        

        yield return new WaitUntil(() =>
        {
            if (this.slowMotionTimer <= 0)
            {
                return true;
            }
            // Unscaled time keeps the countdown in real seconds even if the game's time scale
            // changes.
            this.slowMotionTimer -= Time.unscaledDeltaTime;
            return false;
        });
        
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = 1f;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1f;
    }

    void ComboManager_OnComboAdded(int curCombo)
    {
        

        // While a boost runs the multiplier is above 1, so combos are ignored and do not count
        // toward the next boost.
        if (SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler > 1f)
        {
            return;
        }

        this.count++;

        // With a threshold of 20, the 20th counted combo fires the boost and count resets to 0, so
        // the next boost needs 20 more.
        if (this.count % this.comboThreshold == 0)
        {
            if (this.slowMotionTimer <= 0)
            {
                SingleInstance<BattleController>.Instance.StartCoroutine(this.SlowMotionCoroutine());
            }
            else
            {
                this.slowMotionTimer += duration;
                SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = this.ballVelocityMultiplier;
                SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = this.ballVelocityMultiplier;
            }
            this.count = 0;
        }
    }

    void ComboManager_OnComboStop(int curCombo)
    {
    }

    public override void End(Hero hero)
    {
        if (!this.isActivated)
        {
            return;
        }

        base.End(hero);

        this.count = 0;
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = 1f;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1f;

        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }
}

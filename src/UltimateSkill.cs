/*
 * Defines the shared lifecycle for ultimate skills. CastSkillBegan marks the skill active, stamps
 * the use time for cooldown and runs SkillCoroutine on the BattleController instance.
 * CastSkillOver stops that coroutine and the hint coroutine, closes any QTE, records the skill as
 * learned in the save, then fires the per-instance delegate and the static event. Subclasses
 * override SkillCoroutine, FinishQTE and the cast methods, and the isActive flag makes repeated
 * ends harmless. Energy cost and duration are read through lazily created CustomAttribute objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 所有终极技能的基类
/// </summary>
public class UltimateSkill : SkillLogic, IActive {

    // 最终消耗能量
    // (baseEnergyCost + energyCostGrowth * (level-1)) * energyMultiplier (one rounded)
    public int coolDown;
    public int baseEnergyCost = 10;
    public int duration = 10;
    public int energyCostGrowth;
    public int spellAnimId;

    public bool showActiveTimer;
    public bool doCameraFocus = true;
    protected Coroutine spellMainCoroutine;
    protected Coroutine spellHintCoroutine;

    protected bool learnedSkill = false;
    /// <summary>
    /// Starting at -99 means no cooldown is running at first. For example, at Time.time 0 with
    /// coolDown 10, 0 - (-99) = 99 is not below 10.
    /// </summary>
    protected float lastUseSpellTime = -99;

    protected int cooldownMod = 0;

    protected float energyMulitplier = 1f;
    protected bool canInput = true;

    public System.Action<UltimateSkill> delegateOnSkillFinished;

    public bool CanInput
    {
        get {
            return canInput;
        }
        set {
            canInput = value;
        }
    }

    /// <summary>
    /// Cooldown is the sum of coolDown and cooldownMod; for example, 10 + (-2) gives 8.
    /// </summary>
    public float Cooldown {
        get {
            return coolDown + cooldownMod;
        }
    }

    protected CustomAttribute attribute_duration;
    public CustomAttribute DurationAttribute {
        get {
            if (attribute_duration == null) {
                attribute_duration = new CustomAttribute(duration);
            }
            return attribute_duration;
        }
    }
    /// <summary>
    /// The attribute is built from the duration field on first access. The int is copied at that
    /// point, so later changes to duration are not seen here.
    /// </summary>
    public virtual float Duration {
        get {
            if (attribute_duration == null) {
                attribute_duration = new CustomAttribute(duration);
            }
            return attribute_duration.CurrentValue;
        }
    }

    public float EnergyMulitplier {
        get {
            return energyMulitplier;
        }
        set {
            energyMulitplier = value;
        }
    }

    protected CustomAttribute attribute_energyCost;
    public CustomAttribute EnergyCostAttribute {
        get {
            if (attribute_energyCost == null) {
                attribute_energyCost = new CustomAttribute(baseEnergyCost);
            }
            return attribute_energyCost;
        }
    }
    public int EnergyCost {
        get {
            // The base is rewritten from the level on every read. With base 10, growth 2 and level
            // 3 the base is 14; with a multiplier of 1.5 the cost becomes 21, always clamped to
            // 0..99. RoundToInt rounds halves to even, so 10.5 becomes 10.
            EnergyCostAttribute.BaseValue = baseEnergyCost + (level - 1) * energyCostGrowth;
            return Mathf.Clamp(Mathf.RoundToInt(EnergyCostAttribute.CurrentValue * energyMulitplier), 0, 99);
        }
    }

    public static event System.Action<UltimateSkill> OnSkillBegan;
    public static event System.Action<UltimateSkill> OnSkillFinished;

    public bool InQTE {
        get {
            return inQte;
        }
    }
    public bool hasQte = false;
    protected bool inQte = false;
    public System.Action<UltimateSkill> delegateOnSkillQteFinished { get; set; }

    /// <summary>
    /// Ends an active skill early when the hero dies. It does nothing if the skill is inactive.
    /// </summary>
    public void OnHeroDead(Hero hero) {
        if (isActive) {
            if (spellMainCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            if (spellHintCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellHintCoroutine);
            }
            CastSkillOver();
        }
    }

    protected bool isActive;
    protected float timer;
    /// <summary>
    /// Does nothing if the state is unchanged; virtual so subclasses can react.
    /// </summary>
    public virtual void SetActive(bool active) {
        if (isActive == active) {
            return;
        }
        isActive = active;
    }

    public bool IsActivated {
        get {
            return isActive;
        }
    }

    public float LastUseSkillTime {
        get {
            return lastUseSpellTime;
        }
        set {
            lastUseSpellTime = value;
        }
    }

    /// <summary>
    /// The base class never counts timer down; only SetTimer and subclasses write it.
    /// </summary>
    public float RemainingActiveTime {
        get {
            return timer;
        }
    }

    public virtual bool InCooldown {
        get {
            // For example, a skill used at 20 with cooldown 8 stays in cooldown until 28.
            return (Time.time - lastUseSpellTime) < Cooldown;
        }
    }

    public virtual void CastSkillBegan(GameObject target, Vector3 position) {
        SetActive(true);
        // Read before CastSkillOver adds the skill to the save, so the first use sees false.
        learnedSkill = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.learnedSkills.Contains(this.SkillMeta.ID);

        LastUseSkillTime = Time.time;
        // The coroutine runs on the BattleController, so the stop calls must target that same
        // host.
        spellMainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillCoroutine());

        if (OnSkillBegan != null)
            OnSkillBegan.Invoke(this);
    }

    /// <summary>
    /// The isActive guard makes a second call do nothing. The order is: stop the coroutines, close
    /// the QTE (which fires its delegate), record the skill as learned, then call the delegate and
    /// the static event.
    /// </summary>
    public virtual void CastSkillOver() {
        if (isActive) {
            SetActive(false);
            if (spellMainCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            if (spellHintCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellHintCoroutine);
            }
            if (inQte) {
                FinishQTE();
            }

            Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            if (!player.currentSave.basicData.learnedSkills.Contains(this.SkillMeta.ID)) {
                player.currentSave.basicData.learnedSkills.Add(this.SkillMeta.ID);
            }

            // delegate
            if (delegateOnSkillFinished != null) {
                delegateOnSkillFinished(this);
            }

            // event
            if (OnSkillFinished != null) {
                OnSkillFinished(this);
            }
        }
    }

    public void EnterCooldown() {
        // Moves the last-use time back by the cooldown-reduction total, so the cooldown ends that
        // many seconds sooner. A reduction of 2 with cooldown 10 makes the skill ready after 8 s.
        this.LastUseSkillTime = Time.time - Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroSkillCooldownReduction);
    }

    public void SetTimer(float timeLeft) {
        timer = timeLeft;
    }

    protected virtual IEnumerator SkillCoroutine() {
        // Must begin after the skill instance is initialized
        yield return null;
    }

    protected virtual IEnumerator SkillHintCoroutine() {
        yield return null;
    }

    /// <summary>
    /// The inQte guard makes the QTE delegate fire at most once per QTE.
    /// </summary>
    protected virtual void FinishQTE() {
        if (inQte) {
            inQte = false;
            if (delegateOnSkillQteFinished != null) {
                delegateOnSkillQteFinished(this);
            }
        }
    }
}

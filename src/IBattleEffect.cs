/*
 * Defines the interfaces for timed battle effects and BattleEffect, their shared base. The base
 * holds the effect's name and element, its duration and degree parameters, its target references,
 * a timer and stack counters. GetEffect maps an effect name to a new subclass instance with no
 * sender. In the lifecycle, Start binds and activates a target, subclasses drive the timer in
 * Update, and Die resets modifiers and, if active, deregisters from the target and drops
 * references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IBattleEffect : IActive, IStackable, IBallHit{
	void ClearReference ();
}

public interface IActive{ 
	void SetActive(bool active);
	bool IsActivated { get; }
}

public interface IStackable {
	void AddStack(int level = 1);
	void RemoveStack(int level = 1);
	bool IsStackable { get; set; }
	int StackLevel { get; set; }
	int MaxStackLevel { get; set; }
	void ClearStack ();
}


[System.Serializable]
public class BattleEffect : IBattleEffect, IActive, IStackable, IBallHit {

	[Serializable]
	public struct BasicAttribute{
		public BattleEffectName name;
		public ElementType element;
	}
	public BasicAttribute attribute;

	[Serializable]
	public struct BasicParam {
		public float duration;
		public float initDegree;
		public bool isInfected;
		
		/// <summary>
		/// Packs the per-application settings, namely duration, starting degree and the infected
		/// flag. SetValue copies all three from another instance.
		/// </summary>
		public BasicParam(float _duration, float _initDegree, bool _isInfected) {
			duration = _duration;
			initDegree = _initDegree;
			isInfected = _isInfected;
		}
		
		public void SetValue(BasicParam _param){
			duration = _param.duration;
			initDegree = _param.initDegree;
			isInfected = _param.isInfected;
		}

        public void SetDuration(float _duration)
        {
            duration = _duration;
        }

        public void SetDegree(float _degree)
        {
            initDegree = _degree;
        }
    }	
	public BasicParam param;

	public bool requireActivatedTarget = true;
	public bool durationFade;
	/// <summary>
	/// Starts with 5, but every Duration read overwrites the base with param.duration and returns
	/// the value after modifiers.
	/// </summary>
	protected CustomAttribute durationAttribute = new CustomAttribute(5);
	public CustomAttribute DurationAttribute { 
		get { return durationAttribute; }
	}
	/// <summary>
	/// For example, a param.duration of 4 with no modifiers reads 4.
	/// </summary>
	public float Duration { get { durationAttribute.BaseValue = param.duration; return durationAttribute.CurrentValue; } }
	/// <summary>
	/// Added on top of maxStackLevel when MaxStackLevel is read, and reset to 0 by Die.
	/// </summary>
	public int stackMod;
	public bool canBePurged = true;
    public bool dieOnTargetDeath;
    

	#region IBattleEffect

	protected Character sender;
	protected BattleEffectGenre genes;

	protected GameObject target;
    protected IEffectable target_Effectable;
	protected IChangeColorMod target_ChangeColorMod;

    protected float timer;
	protected bool isActive;
	protected bool isStackable;
	protected int stackLevel;
	protected int maxStackLevel = 2;

	public static BattleEffect GetEffect(BattleEffectName battleEffectName) {
		switch (battleEffectName) {
			// The none name, like any unlisted name, falls back to a burn effect.
			case BattleEffectName.none:
				return new BattleEffectBurn(null);
			case BattleEffectName.burn:
				return new BattleEffectBurn(null);
			case BattleEffectName.frozen:
				return new BattleEffectFrozen(null);
			case BattleEffectName.dance:
				return new BattleEffectDance(null);
			case BattleEffectName.chill:
				return new BattleEffectChill(null);
			case BattleEffectName.accelerate:
				return new BattleEffectAccelerate(null);
			case BattleEffectName.poisoned:
				return new BattleEffectPoison(null);
			case BattleEffectName.shock:
				return new BattleEffectShock(null);
			case BattleEffectName.dimish:
				return new BattleEffectDimish(null);
			case BattleEffectName.blind:
				return new BattleEffectBlind(null);
			case BattleEffectName.oil:
				return new BattleEffectOil(null);
			case BattleEffectName.timestop:
				return new BattleEffectTimestop(null);
			case BattleEffectName.minimizer:
				return new BattleEffectMinimizer(null);
			case BattleEffectName.voided:
				return new BattleEffectVoided(null);
			case BattleEffectName.exorcised:
				return new BattleEffectExorcised(null);
			case BattleEffectName.antigravity:
				return new BattleEffectAntigravity(null);
			case BattleEffectName.fury:
				return new BattleEffectFury(null);
			case BattleEffectName.lost:
				return new BattleEffectLost(null);
			case BattleEffectName.reduceDefense:
				return new BattleEffectReduceDefense(null);
			case BattleEffectName.charm:
				return new BattleEffectCharm(null);
			case BattleEffectName.energySucker:
				return new BattleEffectEnergySucker(null);
			case BattleEffectName.reverse:
				return new BattleEffectReverse(null);
			case BattleEffectName.tank:
				return new BattleEffectTank(null);
			default:
				return new BattleEffectBurn(null);
		}
	}

    public void SetActive(bool active) {
		isActive = active;
    }
	public bool IsActivated { get { return isActive; } }

	public virtual void Start(GameObject _target) {
		SetActive(true);
		target = _target;
        // Searches the target's children, and either lookup may find nothing, which Die allows
        // for.
        target_Effectable = target.GetComponentInChildren<IEffectable>();
        target_ChangeColorMod = target.GetComponentInChildren<IChangeColorMod>();
		// Each Start resets the stack to a single level.
		stackLevel = 1;
	}

	public virtual void Update () {
	}

	public virtual void Die () {
		// The duration modifiers and stackMod are cleared on every call. The rest runs only while
		// active, so a second Die does not deregister again.
		durationAttribute.ClearModifier();
		stackMod = 0;
        // father effect recover active status
        if (isActive) {
            SetActive(false);
            if (target_Effectable != null) {
                target_Effectable.Remove(this);
            }
            timer = 0;
            target = null;
            target_Effectable = null;
        }
    }

    public virtual void ClearReference() {
    }

	public Character Sender {
		get{ return sender; }
		set{ sender = value; }
	}

	public virtual BattleEffectName EffectName { get { return attribute.name; } }
	public BattleEffectGenre EffectGenre { get { return genes; } }
	public ElementType Element { get { return attribute.element; } }

	#endregion

	#region IBallHit
	public virtual void OnBallHit(Collider ball, Vector3 position) {
	}
	#endregion

	public void ResetTimeToMaxDuration() {
		// Refills the timer to the current Duration, including any duration modifiers.
		timer = Duration;
	}

	#region IStackable
	public virtual void AddStack (int level = 1) {
	}

	public virtual void RemoveStack (int level = 1) {
	}

	public virtual void ClearStack () {
		// Only resets the count, since AddStack and RemoveStack do nothing in this base.
		stackLevel = 0;
	}

	public bool IsStackable { get { return isStackable; } set { isStackable = value; } }
	public int StackLevel { get { return stackLevel; } set { stackLevel = value; } }
	/// <summary>
	/// The setter writes the base value and the getter adds stackMod, so setting 3 with stackMod 1
	/// reads back 4.
	/// </summary>
	public int MaxStackLevel { get { return maxStackLevel + stackMod; } set { maxStackLevel = value; } }
	#endregion
}

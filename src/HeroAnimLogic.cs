/*
 * Hero animation state control on top of CharacterAnimLogic. It points the shared state hashes at
 * the Hero Layer and drives idle, hit, spell, evolve and celebrate, choosing between trigger
 * transitions and direct Animator.Play calls. Finished-animation names arrive from
 * HeroAnimCallback and are passed to onHeroAnimFinished, and Evolve also runs a hook that
 * subclasses override.
 */
using UnityEngine;

public class HeroAnimLogic : CharacterAnimLogic
{
	public delegate void OnHeroAnimFinished(HeroAnimLogic animLogic, string animStateName);

	// Only animator in the root layer can trigger this event public action
	public OnHeroAnimFinished onHeroAnimFinished;

	/// <summary>
	/// Animation hash name: Evolve
	/// </summary>
	protected int anim_hash_evolve;

    #region MonoBehaviour Methods
    protected override void Awake()
	{
		// After base.Awake, the state hashes are replaced with layer-prefixed full paths so they
		// match fullPathHash from GetCurrentAnimatorStateInfo(0). Evolve uses a short-name hash,
		// which only Animator.Play uses.
		base.Awake();

		// State transition
		anim_hash_dead = Animator.StringToHash("Hero Layer.Dead");
		anim_hash_alerted = Animator.StringToHash("Hero Layer.Alerted");
		anim_hash_faint = Animator.StringToHash("Hero Layer.Frozen");
		// Get layer -1 non trigger
		anim_hash_attack = Animator.StringToHash("Hero Layer.Attack");
		anim_hash_raiseHand = Animator.StringToHash("Hero Layer.RaiseHand");
		anim_hash_idle = Animator.StringToHash("Hero Layer.Idle");
		anim_hash_hit = Animator.StringToHash("Hero Layer.Hit");
		anim_hash_fallDown = Animator.StringToHash("Hero Layer.FallDown");
		anim_hash_standUp = Animator.StringToHash("Hero Layer.StandUp");
		// Where spell anim become nontrigger
		anim_hash_spell = Animator.StringToHash("Hero Layer.CastSpell");
		anim_hash_walk = Animator.StringToHash("Hero Layer.Walk");
		anim_hash_onfire = Animator.StringToHash("Hero Layer.OnFire");
		anim_hash_dance = Animator.StringToHash("Hero Layer.Dance");
		anim_hash_digout = Animator.StringToHash("Hero Layer.Dig Out");

		// Other hash name string
		anim_hash_evolve = Animator.StringToHash("Evolve");
	}
	#endregion

	public virtual void ClearAnimationProps()
	{ }
	public virtual void OnAnimEvolve()
	{
		ResetAllTrigger();
		// Play she animation
		anim.Play(anim_hash_evolve, -1, 0f);
	}

	/// <summary>
	/// Fires when evolve anim finishes
	/// </summary>
	public virtual void OnAnimEvovleFinished()
	{ }

	public void OnAnimFinished(string animName)
	{
		if (onHeroAnimFinished != null)
		{
			onHeroAnimFinished(this, animName);
		}

		// If it's the evovle anim
		if (animName.Equals("Evolve"))
		{
			OnAnimEvovleFinished();
		}
	}

	public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
	{
		// No idle if he's already dead
		if (health != null && health.IsDead)
		{
			return;
		}

		// Set parameter
		anim.SetFloat(anim_hash_IdleWay, (int)idleWay);
		// Get current anim state
		AnimatorStateInfo anim_state = anim.GetCurrentAnimatorStateInfo(0);
		// Check if it's dead
		if (anim_state.fullPathHash == anim_hash_dead)
		{
			// Play switches straight from Dead to Idle instead of using the trigger. This branch
			// is reached only when health is absent or no longer dead.
			anim.Play(anim_hash_idle);
		}
		else if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != anim_hash_idle)
		{
			// Set OnIdle trigger on
			anim.SetTrigger(anim_hash_trigIdle);
		}
	}

    public override void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false)
	{
		// Just play the animation
		if (playAnimationDirectly)
		{
			// Direct mode restarts Hit before the death check, so Hit plays even on a dead hero.
			anim.Play(anim_hash_hit, -1, 0);
			return;
		}
		// No idle if he's already dead
		if (health != null && health.IsDead)
		{
			return;
		}

		// Get current anim
		int anim_state = anim.GetCurrentAnimatorStateInfo(0).fullPathHash;
		// Get hit type
		anim.SetFloat(anim_hash_hitWay, (int) hitAnimWay);
		// A repeat hit while already in Hit restarts the state from time 0 with Play rather than
		// setting the trigger.
		if (anim_state != anim_hash_hit)
		{
			// Then interrupt from any current state to onHit trigger
			anim.SetTrigger(anim_hash_trigHit);
		}
		else
		{
			// Get hit twice at the same time
			anim.Play(anim_hash_hit, -1, 0);
		}
	}

	/// <summary>
	/// Fire with this to attack with projectile
	/// </summary>
	public override void OnAnimSpell(float spellWay, float spellSpeed = 1, bool autoIdleAfterSpell = true)
	{
		// Pending triggers are cleared first, so one set earlier cannot fire a transition out of
		// CastSpell.
		ResetAllTrigger();
		// Set parameter
		anim.SetFloat(anim_hash_SpellWay, spellWay);
		// Play spell
		anim.Play(anim_hash_spell, -1, 0f);

		// After spell done, automatically back to idle state. It isa default phenomenon.
		if (autoIdleAfterSpell)
		{
			// The Idle trigger stays pending until a transition consumes it. The alien's laser
			// passes false here.
			anim.SetTrigger(anim_hash_trigIdle);
		}
	}

	/// <summary>
	/// Let the charactre play celebrate anim
	/// </summary>
	public void OnAnimCelebrate()
	{
		// Reset all triggers
		ResetAllTrigger();
		anim.Play("Celebrate", -1, 0);
	}
}

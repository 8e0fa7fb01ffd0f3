/*
 * Drives a character's Animator through a set of OnAnim calls, caching every parameter, trigger
 * and state name as an int hash once in Awake so later calls pass hashes instead of strings. Each
 * call takes one of two paths. When the current scene is "MapCore" it jumps straight to a state
 * with Play. Otherwise it sets floats and triggers only when the current base-layer state and the
 * health component allow it, so the controller's transitions do the work. Animator speed is a
 * CustomAttribute whose modifiers are written to anim.speed on every add or remove and cleared on
 * disable. Awake must run before any OnAnim call, because the hashes are zero until then.
 */
using UnityEngine;

public class CharacterAnimLogic : MonoBehaviour, CharacterAnim, IActive
{
  //================ Animator Control======================
  protected Animator anim;                    // Reference to the character's animator component.

  /// <summary>
  /// Found on the same GameObject and may be null. With no health, idle and dance still run, but
  /// the non-map hit path and fall-down do nothing, since they require a living health component.
  /// </summary>
  protected IHealth health;

  protected float currentMovementSpeed = 0f;

  protected float walkAnimSpeed;

  protected float updateTime = 0.2f;

  protected float updateTimer;

  public bool canChangeAnimSpeed = true;

  #region parameters

  /// <summary>
  /// Hashes of the float parameters, filled in Awake. Each Way float is set from an enum or float
  /// argument just before the matching state is entered.
  /// </summary>
  protected int anim_hash_Speed;

  protected int anim_hash_IdleWay;

  protected int anim_hash_WalkWay;

  protected int anim_hash_DeadWay;

  protected int anim_hash_FaintWay;

  protected int anim_hash_DanceWay;

  protected int anim_hash_SpellWay;

  protected int anim_hash_hitWay;

  protected int anim_hash_prepaerAttackWay;

  #endregion

  #region triggers

  /// <summary>
  /// Hashes of the trigger parameters, filled in Awake and cleared together by ResetAllTrigger.
  /// </summary>
  protected int anim_hash_trigPrepareAttack;

  protected int anim_hash_trigSpell;

  protected int anim_hash_trigDead;

  protected int anim_hash_trigAttack;

  protected int anim_hash_trigIdle;

  protected int anim_hash_trigWalk;

  protected int anim_hash_trigHit;

  protected int anim_hash_trigOnFire;

  protected int anim_hash_trigOffFire;

  protected int anim_hash_trigFaint;

  protected int anim_hash_trigUnfaint;

  protected int anim_hash_trigAlert;

  protected int anim_hash_trigDance;

  protected int anim_hash_trigOffDance;

  protected int anim_hash_trigStandUp;

  protected int anim_hash_trigFalldown;

  #endregion

  #region animation states

  /// state
  protected int anim_hash_dead;
  /// <summary>
  /// State hashes are compared with AnimatorStateInfo.fullPathHash or passed to Play, which is why
  /// most are hashed from the layer-qualified name "Base Layer.X" rather than the short name.
  /// </summary>
  protected int anim_hash_alerted;
  protected int anim_hash_faint;
  protected int anim_hash_attack;
  protected int anim_hash_raiseHand;
  protected int anim_hash_idle;
  protected int anim_hash_hit;
  protected int anim_hash_fallDown;
  protected int anim_hash_standUp;
  protected int anim_hash_spell;
  protected int anim_hash_walk;
  protected int anim_hash_onfire;
  protected int anim_hash_dance;
  protected int anim_hash_digin;
  protected int anim_hash_digout;
  #endregion
  //================ Animator Control======================

  protected bool checkCurrentScene = false;

  protected bool inMapScene = false;

  /// <summary>
  /// Worked out once per instance, on first read: the scene name is compared with "MapCore" and the
  /// result is cached, so a later scene change is not seen by this component.
  /// </summary>
  protected bool playAnimationDirectly
  {
    get
    {
      if (!checkCurrentScene)
      {
        checkCurrentScene = true;

        inMapScene = (GlobalGameController.currentScene.Equals("MapCore"));
      }
      return inMapScene;
    }
  }

  /// <summary>
  /// Set only through SetActive and read through IsActivated; the animation calls here never check
  /// it.
  /// </summary>
  protected bool isActive = false;

  /// <summary>
  /// Starts at 1.0; Awake replaces the base with the animator's own speed. CurrentValue, base plus
  /// the applied modifiers, is what gets written to anim.speed.
  /// </summary>
  protected CustomAttribute animatorSpeed = new CustomAttribute(1.0f);

  /// <summary>
  /// GetComponentInChildren also searches this GameObject itself, so an Animator on the root is
  /// found before one on a child.
  /// </summary>
  protected virtual void Awake()
  {
    anim = gameObject.GetComponentInChildren<Animator>();
    health = GetComponent<IHealth>();

    anim_hash_Speed = Animator.StringToHash("Speed");
    anim_hash_IdleWay = Animator.StringToHash("IdleWay");
    anim_hash_WalkWay = Animator.StringToHash("WalkWay");
    anim_hash_DeadWay = Animator.StringToHash("DeadWay");
    anim_hash_FaintWay = Animator.StringToHash("FaintWay");
    anim_hash_DanceWay = Animator.StringToHash("DanceWay");
    anim_hash_SpellWay = Animator.StringToHash("SpellWay");
    anim_hash_hitWay = Animator.StringToHash("HitWay");
    anim_hash_prepaerAttackWay = Animator.StringToHash("PrepareAttackWay");

    anim_hash_trigDead = Animator.StringToHash("trigDead");
    anim_hash_trigAttack = Animator.StringToHash("trigAttack");
    anim_hash_trigSpell = Animator.StringToHash("trigSpell");
    anim_hash_trigIdle = Animator.StringToHash("trigIdle");
    anim_hash_trigWalk = Animator.StringToHash("trigWalk");
    anim_hash_trigHit = Animator.StringToHash("trigHit");
    anim_hash_trigOnFire = Animator.StringToHash("trigOnFire");
    anim_hash_trigOffFire = Animator.StringToHash("trigOffFire");
    anim_hash_trigFaint = Animator.StringToHash("trigFaint");
    anim_hash_trigUnfaint = Animator.StringToHash("trigUnfaint");
    anim_hash_trigAlert = Animator.StringToHash("trigAlert");
    anim_hash_trigDance = Animator.StringToHash("trigDance");
    anim_hash_trigOffDance = Animator.StringToHash("trigOffDance");
    anim_hash_trigStandUp = Animator.StringToHash("trigStandUp");
    anim_hash_trigFalldown = Animator.StringToHash("trigFallDown");
    anim_hash_trigPrepareAttack = Animator.StringToHash("trigPrepareAttack");

    anim_hash_alerted = Animator.StringToHash("Base Layer.Alerted");
    anim_hash_faint = Animator.StringToHash("Base Layer.Faint");
    anim_hash_attack = Animator.StringToHash("Base Layer.Attack");
    anim_hash_raiseHand = Animator.StringToHash("Base Layer.RaiseHand");
    anim_hash_idle = Animator.StringToHash("Base Layer.Idle");
    anim_hash_hit = Animator.StringToHash("Base Layer.Hit");
    anim_hash_fallDown = Animator.StringToHash("Base Layer.FallDown");
    anim_hash_standUp = Animator.StringToHash("Base Layer.StandUp");
    anim_hash_spell = Animator.StringToHash("Base Layer.CastSpell");
    anim_hash_walk = Animator.StringToHash("Base Layer.Walk");
    anim_hash_onfire = Animator.StringToHash("Base Layer.OnFire");
    anim_hash_dance = Animator.StringToHash("Base Layer.Dance");
    anim_hash_digin = Animator.StringToHash("Dig In");
    anim_hash_digout = Animator.StringToHash("Base Layer.Dig Out");
    anim_hash_dead = Animator.StringToHash("Dead");

    // The base speed is captured only when the animator was found here. If only Start's fallback
    // finds it, the base stays at 1.0.
    if (anim != null)
      animatorSpeed.BaseValue = anim.speed;
  }

  /// <summary>
  /// Fallback lookup on the first child only, for when Awake found no animator.
  /// </summary>
  protected virtual void Start()
  {
    if (anim == null)
      anim = transform.GetChild(0).GetComponent<Animator>();
    if (anim == null)
    {
      Debug.LogError("Cannot find animator");
    }
  }

  protected virtual void OnEnable()
  {
  }

  /// <summary>
  /// Dropping every modifier and rewriting anim.speed means a re-enabled character starts at its
  /// base speed rather than keeping a slow or haste left over from before.
  /// </summary>
  protected virtual void OnDisable()
  {
    if (animatorSpeed != null)
    {
      animatorSpeed.ClearModifier();
      if (anim != null)
        anim.speed = animatorSpeed.CurrentValue;
    }
  }

  /// <summary>
  /// Skipped when there is no animator or it is not initialized yet, so it is harmless to call
  /// early. Clearing pending triggers stops a trigger queued earlier from firing a transition right
  /// after a state is forced with Play.
  /// </summary>
  public void ResetAllTrigger()
  {
    if (anim != null && anim.isInitialized)
    {
      anim.ResetTrigger(anim_hash_trigDead);
      anim.ResetTrigger(anim_hash_trigAttack);
      anim.ResetTrigger(anim_hash_trigIdle);
      anim.ResetTrigger(anim_hash_trigWalk);
      anim.ResetTrigger(anim_hash_trigHit);
      anim.ResetTrigger(anim_hash_trigOnFire);
      anim.ResetTrigger(anim_hash_trigOffFire);
      anim.ResetTrigger(anim_hash_trigFaint);
      anim.ResetTrigger(anim_hash_trigUnfaint);
      anim.ResetTrigger(anim_hash_trigAlert);
      anim.ResetTrigger(anim_hash_trigDance);
      anim.ResetTrigger(anim_hash_trigOffDance);
      anim.ResetTrigger(anim_hash_trigStandUp);
      anim.ResetTrigger(anim_hash_trigFalldown);
      anim.ResetTrigger(anim_hash_raiseHand);
      anim.ResetTrigger(anim_hash_trigPrepareAttack);
    }
  }

  /************************************************************
  *Anim Callback
  *************************************************************/
  public void SetActive(bool active)
  {
    isActive = active;
  }

  public bool IsActivated
  {
    get
    {
      return isActive;
    }
  }

  /// <summary>
  /// This base version only fires the trigger; attackWay and attackSpeed are not read here, so
  /// subclasses that override it decide how they are used.
  /// </summary>
  public virtual void OnAnimAttack(float attackWay, float attackSpeed = 1)
  {
    anim.SetTrigger(anim_hash_trigAttack);
  }

  /// <summary>
  /// The trigger and the PrepareAttackWay float are set in the same frame, so the transition sees
  /// the new float when it is evaluated. step is not read here.
  /// </summary>
  public virtual void OnAnimPrepareAttack(float prepareAttackWay = 0, int step = 0)
  {
    anim.SetTrigger(anim_hash_trigPrepareAttack);
    anim.SetFloat(anim_hash_prepaerAttackWay, prepareAttackWay);
  }

  public virtual void OnAnimSpell(float spellWay, float spellSpeed = 1, bool autoIdleAfterSpell = true)
  {
    // Pending triggers are cleared first so the forced spell state is not left at once by a stale
    // trigger. Layer -1 with normalizedTime 0 restarts CastSpell from its start even if it is
    // already playing.
    ResetAllTrigger();
    anim.Play(anim_hash_spell, -1, 0);
  }

  /// <summary>
  /// In the map scene the idle variant is set and Idle is restarted at once, whatever the health
  /// state. Elsewhere a dead character is left alone, a dance is ended with trigOffDance, and
  /// trigIdle fires only when not already in Idle. For example, from Dance both trigOffDance and
  /// trigIdle are set in the same call.
  /// </summary>
  public virtual void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
  {
    if (playAnimationDirectly)
    {
      anim.SetFloat(anim_hash_IdleWay, (float)(idleWay));
      anim.Play(anim_hash_idle, -1, 0);
    }
    else
    {
      if (health != null && health.IsDead)
        return;

      // exit the dance animation. 
      AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(0);
      if (currentState.fullPathHash == anim_hash_dance)
      {
        anim.SetTrigger(anim_hash_trigOffDance);
      }

      anim.SetFloat(anim_hash_IdleWay, (float)(idleWay));

      // The state is read again rather than reusing currentState, so the check runs against the
      // animator's current frame info after the dance trigger was set.
      if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != anim_hash_idle)
        anim.SetTrigger(anim_hash_trigIdle);
    }
  }

  /// <summary>
  /// The map path sets WalkWay and restarts Walk. The trigger path only fires trigWalk when not
  /// already walking and leaves WalkWay as it was.
  /// </summary>
  public virtual void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal)
  {
    if (playAnimationDirectly)
    {
      anim.SetFloat(anim_hash_WalkWay, (float)(walkAnimWay));
      anim.Play(anim_hash_walk, -1, 0);
    }
    else
    {
      // IsName matches either the short name or the full path, so "Walk" matches the base-layer
      // Walk state.
      if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Walk"))
        anim.SetTrigger(anim_hash_trigWalk);
    }
  }

  /// <summary>
  /// Triggering only when not already in Alerted keeps a queued trigger from re-entering the state
  /// after it ends.
  /// </summary>
  public virtual void OnAnimAlert()
  {
    if (playAnimationDirectly)
    {
      anim.Play(anim_hash_alerted, -1, 0);
    }
    else
    {
      if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Alerted"))
        anim.SetTrigger(anim_hash_trigAlert);
    }
  }

  /// <summary>
  /// The map path restarts Hit unconditionally. Otherwise HitWay and trigHit are set only for a
  /// living character with a health component. pauseAnim and random are not read here.
  /// </summary>
  public virtual void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false)
  {
    if (playAnimationDirectly)
    {
      anim.Play(anim_hash_hit, -1, 0);
    }
    else
    {
      if (health != null && !health.IsDead)
      {
        anim.SetFloat(anim_hash_hitWay, (float)(hitAnimWay));
        anim.SetTrigger(anim_hash_trigHit);
      }
    }
  }

  /// <summary>
  /// Speed is forced to 1 so death plays at normal rate whatever modifiers are active.
  /// animatorSpeed itself is not changed, so the next Add or Remove call writes its CurrentValue
  /// back.
  /// </summary>
  public virtual void OnAnimDeath(float dieWay = 0, bool random = true)
  {
    anim.speed = 1;

    int randomway = 0;
    if (random)
    {
      // The integer overload of Random.Range excludes its upper bound, so randomway is 0 or 1.
      randomway = Random.Range(0, 2);
      anim.SetFloat(anim_hash_DeadWay, randomway);
    }
    else
    {
      anim.SetFloat(anim_hash_DeadWay, dieWay);
    }

    // Play with default arguments uses layer -1 and the default normalizedTime, so unlike the
    // calls passing 0 it does not restart a state that is already playing.
    anim.Play(anim_hash_dead);
  }

  /// <summary>
  /// Fires trigFaint whatever the current state; faintAnimWay is not read here.
  /// </summary>
  public virtual void OnAnimFaint(FaintAnimWay faintAnimWay = FaintAnimWay.frozen)
  {
    anim.SetTrigger(anim_hash_trigFaint);
  }

  /// <summary>
  /// The unfaint trigger is set only while in the "Frozen" state, so it is not left queued to fire
  /// later from some other state.
  /// </summary>
  public virtual void OnAnimUnfaint()
  {
    if (anim.GetCurrentAnimatorStateInfo(0).IsName("Frozen"))
    {
      anim.SetTrigger(anim_hash_trigUnfaint);
    }
  }

  /// <summary>
  /// In the map scene Dance is restarted directly. Otherwise DanceWay and trigDance are set only
  /// when the character is not dead and not already in Dance.
  /// </summary>
  public virtual void OnAnimDance(DanceType danceType)
  {
    if (playAnimationDirectly)
    {
      anim.Play(anim_hash_dance, -1, 0);
    }
    else
    {
      if (health != null && health.IsDead)
        return;

      if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != anim_hash_dance)
      {
        anim.SetFloat(anim_hash_DanceWay, (float)(danceType));
        anim.SetTrigger(anim_hash_trigDance);
      }
    }
  }

  /// <summary>
  /// Ends the dance only if Dance is the current base-layer state and the character is not dead;
  /// otherwise it does nothing.
  /// </summary>
  public virtual void OnAnimDanceOver()
  {
    if (health != null && health.IsDead)
      return;

    if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == anim_hash_dance)
    {
      anim.SetTrigger(anim_hash_trigOffDance);
    }
  }

  /// <summary>
  /// Guarded so repeated calls while burning do not leave a trigOnFire queued.
  /// </summary>
  public virtual void OnAnimOnFire()
  {
    if (!anim.GetCurrentAnimatorStateInfo(0).IsName("OnFire"))
      anim.SetTrigger(anim_hash_trigOnFire);
  }

  public virtual void OnAnimOffFire()
  {
    if (anim.GetCurrentAnimatorStateInfo(0).IsName("OnFire"))
    {
      anim.SetTrigger(anim_hash_trigOffFire);
      // to prevent trigger the on-fire while un-fired.
      anim.ResetTrigger(anim_hash_trigOnFire);
    }
  }

  /// <summary>
  /// Resets trigFallDown and then jumps to FallDown with Play, so no pending trigger can start it a
  /// second time. Does nothing when there is no health component or the character is dead.
  /// </summary>
  public virtual void OnAnimFallDown(FallDownAnimWay falldownAnimWay = FallDownAnimWay.random)
  {
    if (health != null && !health.IsDead)
    {
      anim.ResetTrigger(anim_hash_trigFalldown);
      anim.Play(anim_hash_fallDown);
    }
  }

  /// <summary>
  /// Fires trigStandUp with no state or health check; the controller's transitions decide whether
  /// it takes effect.
  /// </summary>
  public virtual void OnAnimStandUp()
  {
    anim.SetTrigger(anim_hash_trigStandUp);
  }

  /// <summary>
  /// Restarts the dig-in state from its start on every layer, with no state or health check.
  /// </summary>
  public virtual void OnAnimDigIn()
  {
    anim.Play(anim_hash_digin, -1, 0);
  }

  public virtual void OnAnimDigOut()
  {
    anim.Play(anim_hash_digout, -1, 0);
  }

  /// <summary>
  /// anim.speed is rewritten at once from CurrentValue. Callers should later pass the same modifier
  /// instance to RemoveAnimatorSpeedModifier to undo it.
  /// </summary>
  public void AddAnimatorSpeedModifier(AttributeModifier modifier)
  {
    if (animatorSpeed != null)
    {
      animatorSpeed.AddModifier(modifier);
      if (anim != null)
        anim.speed = animatorSpeed.CurrentValue;
    }
  }

  /// <summary>
  /// Undoes AddAnimatorSpeedModifier for the same instance and writes the recomputed CurrentValue
  /// to the animator straight away.
  /// </summary>
  public void RemoveAnimatorSpeedModifier(AttributeModifier modifier)
  {
    if (animatorSpeed != null)
    {
      animatorSpeed.RemoveModifier(modifier);
      if (anim != null)
        anim.speed = animatorSpeed.CurrentValue;
    }
  }
}

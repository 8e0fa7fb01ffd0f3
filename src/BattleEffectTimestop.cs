/*
 * Freezes a target in time. Start faints it for Duration, toggles its collider, freezes its
 * rigidbody, unequips everything, plays a sound and pushes a grayscale color change. Update splits
 * the duration into three phases: a slowdown over the first 5%, a full freeze with the Animator
 * disabled, and a speed-up over the last 10%. Die removes the color change and the speed modifier
 * and turns the Animator back on. Restacking a running effect resets the timer and renews the
 * faint.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectTimestop : BattleEffect
{
    /// <summary>
    /// Read-only access to the frozen target.
    /// </summary>
    public GameObject Target { get { return target; } }

    // members
    private float frozenTime = 20.0f;
    /// <summary>
    /// These two values are fractions of frozenTime that size the slowdown and speed-up phases.
    /// </summary>
    private float slowdownTime = 0.05f;
    private float speedupTime = 0.1f;

    private EffectableObjectColorMod colorMod;
    private Color frozenMainColor = new Color(200.0f / 255, 200.0f / 255, 200.0f / 255);
    private Color frozenAdditiveColor = new Color(100.0f / 255, 100.0f / 255, 100.0f / 255);

    private Animator targetAnimator;
    private CharacterAnimLogic animLogic;
    private AttributeModifier animSpeedModifier;

    public static AudioClip sfx_timestopActivate;

    public BattleEffectTimestop(Character _sender) : base()
    {
        attribute.name = BattleEffectName.timestop;
        attribute.element = ElementType.Nature;

        durationFade = true;
        sender = _sender;

        genes = BattleEffectGenre.faint;
        colorMod = new EffectableObjectColorMod();
        colorMod.grayScale = true;

        dieOnTargetDeath = true;
        isStackable = true;

        if (sfx_timestopActivate == null)
        {
            sfx_timestopActivate = Resources.Load<AudioClip>("Audio/sfx_exorcistSeal");
        }

        animSpeedModifier = new AttributeModifier(1.0f, AttributeModifierAlgorithmType.Equal);
    }

    public override void ClearReference()
    {
        sfx_timestopActivate = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // A non-positive Duration logs an error and skips all of the freezing steps.
        if (Duration <= 0)
        {
            Debug.LogError("fTime <= 0");
            return;
        }

        // The phase bounds in Update are measured against this copy of the duration taken at
        // Start.
        frozenTime = Duration;
        timer = frozenTime;

        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
        {
            x.EnterFaint(Duration);
        });
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) =>
        {
            x.ToggleCollider(true);
        });
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) =>
        {
            x.FreezeRigidbody();
        });
        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) =>
        {
            x.UnequipAll();
        });
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_timestopActivate, false);

        if (target_Effectable != null)
        {
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        targetAnimator = target.GetComponentInChildren<Animator>();
        animLogic = target.GetComponent<CharacterAnimLogic>();
    }

    public override void Update()
    {

        if (!isActive)
        {
            return;
        }

        if (timer > 0)
        {
            timer -= Time.deltaTime;

            // Example with a Duration of 10: the slowdown phase runs while the timer is above 9.5,
            // and a timer of 9.75 gives a modifier of 1 - 0.25 / 0.5 = 0.5. The speed-up phase
            // runs below 1, and a timer of 0.25 gives 1 - 0.25 / 1 = 0.75. Between the two, the
            // Animator is disabled.
            if (timer > frozenTime - slowdownTime * frozenTime) // slow down
            {
                if (animLogic != null)
                {
                    animSpeedModifier.value = 1 - ((frozenTime - timer) / (slowdownTime * frozenTime));
                    animLogic.AddAnimatorSpeedModifier(animSpeedModifier);
                }
            }
            else if (timer < speedupTime * frozenTime)
            {
                if (targetAnimator != null)
                {
                    // The Animator is re-enabled at the start of the speed-up so that the changing
                    // modifier has something to act on.
                    targetAnimator.enabled = true;
                }

                if (animLogic != null)
                {
                    animSpeedModifier.value = 1 - (timer / (speedupTime * frozenTime));
                    animLogic.AddAnimatorSpeedModifier(animSpeedModifier);
                }
            }

            else
            {
                // During the full freeze the modifier is removed and the Animator disabled, so
                // animation stops outright rather than running at speed zero.
                if (animLogic != null)
                {
                    animLogic.RemoveAnimatorSpeedModifier(animSpeedModifier);
                }

                if (targetAnimator != null)
                {
                    targetAnimator.enabled = false;
                }
            }
        }
        else if (timer < 0)
        {
            timer = 0;
            Die();
        }
    }

    public override void Die()
    {
        if (target_Effectable != null)
        {
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }

        if (animLogic != null)
        {
            animLogic.RemoveAnimatorSpeedModifier(animSpeedModifier);
        }
        // The Animator is re-enabled and its reference dropped, so the target never stays stuck
        // with animation turned off.
        if (targetAnimator != null)
        {
            targetAnimator.enabled = true;
            targetAnimator = null;
        }

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (!isStackable)
        {
            return;
        }

        // Only a running effect is refreshed. Resetting the timer to Duration while frozenTime
        // keeps its Start value puts the effect back at the start of the slowdown phase when
        // Duration is unchanged.
        if (timer > 0)
        {
            timer = Duration;
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
            {
                x.EnterFaint(Duration);
            });
        }
    }
}

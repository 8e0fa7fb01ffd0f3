/*
 * Casts the clown's ultimate. The cast coroutine makes the hero undamageable, waits for activation
 * and focuses the camera, then after the charge starts slow motion and a half-speed spell
 * animation. Animation events turn the clown toward the ship and back, then call ExecuteSkill,
 * which drops focus, leaves the cinematic and finishes one frame later. Damage is re-enabled two
 * seconds after the finish, and a stage ending mid-skill ends the skill.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class HeroClownSpellCaster : HeroSpellCaster
{
    public AudioClip[] sfx_spellPose;

    /// <summary>
    /// Jump time for jumping
    /// </summary>
    public float jumpTime = 1;

    /// <summary>
    /// Rotate animation component
    /// </summary>
    private RotateAnimation rotAnim;

    #region Monobehaviour methods
    protected override void Awake()
    {
        base.Awake();
        // Rotations ignore time scale, so the jump turns run at normal speed under slow motion.
        rotAnim = this.GetOrAddComponent<RotateAnimation>();
        // Does not accept time scale
        rotAnim.ignoreTimeScale = true;
    }

    protected override void OnEnable()
    {
        // Subscribing in OnEnable and removing in OnDisable keeps the static event from calling a
        // disabled caster.
        base.OnEnable();
        // Subscribe to OnLevelFinished on BattleScene
        BattleController.OnStageFinished += GameController_OnLevelFinished;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unsubscribe to all stage finish event
        BattleController.OnStageFinished -= GameController_OnLevelFinished;
    }

    private void GameController_OnLevelFinished(int obj)
    {
        if (skill != null && skill.IsActivated)
        {
            // Clear QTE parameters
            skill.CastSkillOver();
        }
    }
    #endregion

    protected override IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;
        // Wait until isActivated is true
        yield return new WaitUntil(() => isActivated);

        // Focus on this focus prop
        if (skill.doCameraFocus && !SingleInstance<BattleController>.Instance.Cannon.HasBall && focusPropCinematic != null)
        {
            isCameraFocused = true;
            // Focus on this object
            focusPropCinematic.FocusOnThisObject();
        }

        // Delay more for one frame
        yield return null;

        // A negative spellAnimId means no spell animation. There is then no cinematic or
        // spotlight, and the skill executes right after the charge.
        if (skill.spellAnimId >= 0)
        {
            // Enter cinematic
            SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal);

            // Focus spot light on the hero
            SingleInstance<BattleController>
                .Instance
                .Ship
                .heroSpotLight
                .enabled = true;
        }

        // Spell fx pos
        Vector3 spellFX_pos
            = SingleInstance<BattleController>
            .Instance
            .Ship
            .heroStandPoint
            .position;

        // Spell aura fx
        if (spellAuraFX != null)
        {
            Instantiate(
                spellAuraFX,
                spellFX_pos,
                spellAuraFX.transform.rotation
            );
        }
        // Focus fx
        if (spellFocusFx != null)
        {
            Instantiate(
                spellFocusFx,
                spellFX_pos + Vector3.up * .5f,
                spellFocusFx.transform.rotation
            );
        }

        // wait until its over
        yield return new WaitForSeconds(chargeTime * Time.timeScale);


        // Slow motion starts here, before the spell animation, and DelayedFinishCastSpell stops
        // it.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);

        // Turn on anim
        if (anim != null && skill.spellAnimId >= 0)
        {
            // Play charge success anim 
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
                (x, y) => x.OnAnimSpell(skill.spellAnimId)
            );
            // Slow the anim
            anim.speed = 0.5f;
        }
        else
        {
            // With no animator or no spell animation there is no animation event, so ExecuteSkill
            // is called directly.
            ExecuteSkill();
        }
    }


    public void RotateToShip()
    {
        // Yaw 0 faces the ship and RotateBack returns to yaw 180, both over jumpTime in unscaled
        // time.
        rotAnim.RotateTo(Quaternion.identity, jumpTime);
    }

    public void RotateBack()
    {
        rotAnim.RotateTo(Quaternion.Euler(0, 180f, 0), jumpTime);
    }

    public override void ExecuteSkill()
    {
        base.ExecuteSkill();

        // Give up camera focus now
        if (isCameraFocused && focusPropCinematic != null)
        {
            isCameraFocused = false;
            // Defocus all camera
            focusPropCinematic.Defocus(systemSFX: true);
        }

        if (controlCinematic)
        {
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }

        // Skill progress'll interval handle the rest
        StartCoroutine(DelayedFinishCastSpell());
    }

    /// <summary>
    /// Let some period pass before wrapping up the spell
    /// </summary>
    IEnumerator DelayedFinishCastSpell()
    {
        // Wait one frame
        yield return null;

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Restores normal speed after the half-speed spell animation.
        if (anim != null)
        {
            anim.speed = 1;
        }

        // wrap up anim flow
        FinishCastSpell();
    }

    public override void FinishCastSpell()
    {
        base.FinishCastSpell();
        // The hero is made undamageable again right after the base finish, whatever the base set,
        // until DelayedEnableDamagable runs.
        damagable.isDamagable = false;

        // Clown.... is a bit delay, set damagable back when he already jump back to border
        SingleInstance<BattleController>.Instance.StartCoroutine(DelayedEnableDamagable());
    }

    /// <summary>
    /// Runs on BattleController, so the wait continues even if this caster is disabled; the enabled
    /// check then skips re-enabling damage. The two seconds are scaled time.
    /// </summary>
    IEnumerator DelayedEnableDamagable()
    {
        yield return new WaitForSeconds(2f);
        if (enabled)
        {
            damagable.isDamagable = true;
        }
    }

    /// <summary>
    /// Play spell pose SFX, invocked in clown's spell pose anim
    /// </summary>
    public void PlaySpellPoseSFX(int id)
    {
        if (m_Audio != null && sfx_spellPose.Length > 0)
        {
            if (id >= sfx_spellPose.Length)
            {
                // Out-of-range ids fall back to the first clip, so with three clips id 5 plays
                // clip 0.
                id = 0;
            }
            AudioManager.PlayAudio(m_Audio, sfx_spellPose[id]);
        }
    }
}

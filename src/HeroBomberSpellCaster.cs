/*
 * Casts the bomber's ultimate with sounds and turns. The cast coroutine makes the hero
 * undamageable, waits for activation, and sets up focus, cinematic, spotlight, effects and the
 * charging sound. After the charge it turns the hero to 180 + castSpellAngle and starts the spell
 * animation and slow motion. SelectSpawnPosition freezes the animator, executes the skill and
 * drops focus. DelayedFinishCastSpell then waits out the QTE, stops slow motion and resumes the
 * animator, and the end of the QTE turns the hero back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroBomberSpellCaster : HeroSpellCaster
{
	public AudioClip sfx_summon;
	public AudioClip sfx_startCasting;
	public AudioClip sfx_execute;

	public float castSpellAngle = 45f;

    protected override IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;
        // Wait until isActivated is true
        yield return new WaitUntil(() => isActivated);

        // Focus on this focus prop
        if (skill.doCameraFocus && !SingleInstance<BattleController>.Instance.Cannon.HasBall)
        {
            isCameraFocused = true;
            // Focus on this object
            focusPropCinematic.FocusOnThisObject();
        }

        // Enter cinematic
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal);

        // Focus spot light on the hero
        SingleInstance<BattleController>
            .Instance
            .Ship
            .heroSpotLight
            .enabled = true;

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

		// Play charging SFX
		AudioManager.PlayAudio(s_Audio, sfx_startCasting);

        // wait until its over
        yield return new WaitForSeconds(chargeTime * Time.timeScale);

		// Rotate, because bomberman was always playing OnIdle anim backwards. Kinda weird. I have no idea why though.
		StartCoroutine(RotateCoroutine(180f, 180f + castSpellAngle));

		// Turn on anim
		// Play charge success anim 
		ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
            (x, y) => x.OnAnimSpell(skill.spellAnimId)
        );

        // Slow motion begins after the spell animation is triggered, and DelayedFinishCastSpell
        // ends it.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.01f, 1e13f);

    }

    /// <summary>
    /// Turns over about one real second: timer counts down from 1 in unscaled time, and t = 1 -
    /// timer. With castSpellAngle 45 the hero goes from yaw 180 to 225 and is near 202.5 at half a
    /// second.
    /// </summary>
    IEnumerator RotateCoroutine(float initAngle, float targetAngle)
	{
        Quaternion initRot = Quaternion.Euler(0, initAngle, 0);
        Quaternion targetRot = Quaternion.Euler(0, targetAngle, 0);

		float timer = 1f;

		// Work down timer
		yield return new WaitUntil(() => {
			if (timer < 0)
			{
				return true;
			}
			else
			{
				transform.rotation = Quaternion.Lerp(initRot, targetRot, 1f - timer);
				timer -= Time.unscaledDeltaTime;
				return false;
			}
		});
	}

    /// <summary>
    /// Only the HeroBomber's summoning point marker will fires this
    /// </summary>
    public void SelectSpawnPosition()
    {
        // Set anim speed to 0
        anim.speed = 0;

		// Execute all next steps immediately
		ExecuteSkill();

        // Focus on another thing
        if (isCameraFocused)
        {
            // Focus is dropped only after the skill has executed.
            isCameraFocused = false;
            // Defocus all camera
            focusPropCinematic.Defocus(systemSFX: true);
		}
    }

    /// <summary>
    /// Bomber finally let the animation finish
    /// </summary>
    public override void ExecuteSkill()
    {
        base.ExecuteSkill();

        // Set before the delayed finish starts, so that wait depends only on the QTE ending.
        isFinalAnimationFinished = true;
        StartCoroutine(DelayedFinishCastSpell());
		// Play SFX
		AudioManager.PlayAudio(m_Audio, sfx_execute);
    }

    /// <summary>
    /// Let some period pass before wrapping up the spell
    /// </summary>
    IEnumerator DelayedFinishCastSpell()
    {
        // Wait one frame
        yield return null;

        if (skill.hasQte)
        {
            // Wait until the final animation is finished and the QTE is over
            yield return new WaitUntil(() => isFinalAnimationFinished && !skill.InQTE);
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        anim.speed = 1;

        // Real time, so slow motion cannot stretch this last half second.
        yield return new WaitForSecondsRealtime(.5f);
        // wrap up anim flow
        FinishCastSpell();
    }

	/// <summary>
	/// Resumes the animator frozen in SelectSpawnPosition and turns back from 180 + castSpellAngle
	/// to 180.
	/// </summary>
	protected override void OnQTEFinished(UltimateSkill _skill)
	{
		AudioManager.PlayAudio(m_Audio, sfx_summon);

        anim.speed = 1;

		// Rotate back
		StartCoroutine(RotateCoroutine(180f + castSpellAngle, 180f));
	}
}

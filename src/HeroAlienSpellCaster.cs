/*
 * Casts the alien's ultimate, which is either a laser pistol or a black hole. The cast coroutine
 * waits for activation, sets up focus, cinematic, spotlight and effects, waits out the charge,
 * then starts the spell animation and slow motion. An animation event calls ExecuteSkill, which
 * freezes the animator. For the black hole, AimCoroutine then grows the projectile and turns the
 * hero during the QTE before the animation resumes. ShootCoroutine flies the projectile, spawns
 * the black hole, ends the skill and turns the hero back to yaw 180.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// HeroAlien spell caster.
/// It supports both super laser spell and blackhole spell
/// </summary>
public class HeroAlienSpellCaster : HeroSpellCaster
{
	/// <summary>
	/// Shooting point
	/// </summary>
	[Header("Alien")]
	public Transform shootPoint;
	/// <summary>
	/// black hole projectile prop's fx
	/// </summary>
	public GameObject fx_blackholeProjectile;

	/// <summary>
	/// black hole aiming time
	/// </summary>
	public float aimingTime = 1;
	/// <summary>
	/// projectile's flying time
	/// </summary>
	public float projectileFlyTime = 0.2f;

	/// <summary>
	/// Projectile's max scale
	/// </summary>
	public float projectile_maxScale = 0.75f;
	/// <summary>
	/// Minimun scale
	/// </summary>
	public float projectile_minScale = 0.1f;

	protected override IEnumerator CastSpellCouroutine()
	{
		damagable.isDamagable = false;
		// Wait until isActivated is true
		yield return new WaitUntil(() => isActivated);

		// Focus on this focus prop
		if (skill.doCameraFocus && !SingleInstance<BattleController>.Instance.Cannon.HasBall)
		{
			// Focus is taken only when the cannon holds no ball, and the flag lets ShootCoroutine
			// release only what was taken.
			isCameraFocused = true;
			// Focus on this object
			focusPropCinematic.FocusOnThisObject();
		}

		// Enter cinematic
		if (controlCinematic)
		{
			SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal);
		}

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

		// wait until its over
		yield return new WaitForSeconds(chargeTime * Time.timeScale);

		// Turn on anim
		// Play charge success anim 
		if (skill is UltimateSkill_LaserPistol)
		{
			// WaitForSeconds counts scaled time, so the charge wait above multiplies chargeTime by
			// Time.timeScale: at timeScale 0.5 and chargeTime 2 it waits 1 scaled second, which is
			// about 2 real seconds. The laser plays without the automatic Idle trigger.
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
				(x, y) => x.OnAnimSpell(skill.spellAnimId, 1f, false)
			);
		}
		else
		{
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
				(x, y) => x.OnAnimSpell(skill.spellAnimId, 1f, true)
			);
		}

		// Slow motion starts only once the spell animation is set, and for the black hole
		// ShootCoroutine stops it.
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
	}

    /// <summary>
    /// Called from the aiming animation event. The black hole keeps the animator frozen until
    /// AimCoroutine sees the QTE end, while the laser marks the final animation finished and
    /// resumes at once.
    /// </summary>
    public override void ExecuteSkill()
    {
		// Set anim speed to 0
		anim.speed = 0;
		// Pause animation
		if (skill is UltimateSkill_Blackhole)
		{
			StartCoroutine(AimCoroutine());
		}
		else
		{
			// let it run
			isFinalAnimationFinished = true;
			anim.speed = 1;
		}


		StartCoroutine(DelayedFinishCastSpell());
		// Deal damage,
		base.ExecuteSkill();
	}

	/// <summary>
	/// Let some period pass before wrapping up the spell
	/// </summary>
	IEnumerator DelayedFinishCastSpell()
	{
		// Without a QTE nothing is waited on, so FinishCastSpell runs one frame after
		// ExecuteSkill. With a QTE, it needs both AimCoroutine's release and the end of the QTE.
		if (skill.hasQte)
		{
			// Wait until the final animation is finished and the QTE is over
			yield return new WaitUntil(() => isFinalAnimationFinished && !skill.InQTE);
		}

		// Wait one frame
		yield return null;

		// wrap up anim flow
		FinishCastSpell();
	}

	/// <summary>
	/// All steps use unscaled time, so aiming runs at full speed under slow motion.
	/// </summary>
	IEnumerator AimCoroutine()
	{
		// Scale of bomb from smallest to biggest
		var minScale = Vector3.one * projectile_minScale;
		var maxScale = Vector3.one * projectile_maxScale;
		var skillBlkHole = (UltimateSkill_Blackhole) skill;

		// Play projectile fx
		if (fx_blackholeProjectile != null)
		{
			// Activate the game object
			fx_blackholeProjectile.SetActive(true);
			fx_blackholeProjectile.transform.SetParent(shootPoint);
			// Set a smallest scale
			fx_blackholeProjectile.transform.localScale = minScale;
			// Local rotational offset = Identity
			fx_blackholeProjectile.transform.localRotation = Quaternion.identity;
			// Local position offset = 0
			fx_blackholeProjectile.transform.localPosition = Vector3.zero;
		}

		Vector3 targetPos;
		Quaternion lookRot;
		float timer = 0;

		// Wait until QTE start
		yield return new WaitUntil(() => skill.InQTE);

		// Wait QTE over
		yield return new WaitUntil(delegate {

			// Interrupt by the other means
			if (!skill.InQTE)
			{
				// The predicate runs once per frame, so this wait is the aiming loop, and it ends
				// as soon as InQTE turns false. Holding the target at the hero's height keeps the
				// turn to yaw only, and each frame closes about a sixth of the remaining angle at
				// 60 fps. With aimingTime 1 and scales 0.1 to 0.75, the projectile reaches 0.425
				// after half a second and ends at 0.75.
				return true;
			}

			// Recalculate the direction
			targetPos = skillBlkHole.SpawnPosition;
			// Stay in y = heroFocus.y
			targetPos.y = transform.position.y;
			// Look to target pos
			lookRot = Quaternion.LookRotation(
				targetPos - transform.position,
				Vector3.up
			);
			// Rotate accordingly, no playerTime = 0 situation is allowed
			transform.rotation = Quaternion.Lerp(transform.rotation, lookRot, 10f * Time.unscaledDeltaTime);
			
			// Scale up the bomb, with the timer capped by aiming time
			if (timer < aimingTime)
			{
				// Step up the timer
				timer += Time.unscaledDeltaTime;
				// Scale up the bomb prop
				fx_blackholeProjectile.transform.localScale = Vector3.Lerp(minScale, maxScale, timer / aimingTime);
			}

			// If QTE not completed
			return false;
		});

		// Let the anim flow
		anim.speed = 1;
		// Signal animation is done
		isFinalAnimationFinished = true;
	}

	/// <summary>
	/// Let the projectile fly to the destination
	/// </summary>
	/// <returns></returns>
	public IEnumerator ShootCoroutine()
    {
		// Turn off the focus point
		if (isCameraFocused)
		{
			isCameraFocused = false;
			// Defocus all camera
			focusPropCinematic.Defocus(systemSFX: true);
		}

		if (!(skill is UltimateSkill_Blackhole))
		{
			yield break;
		}

		// Shoot the projectile
		// Detach it from the shooting point
		fx_blackholeProjectile.transform.localScale = Vector3.one;
		fx_blackholeProjectile.transform.SetParent(null);

		float timer = 0f;
		// The starting target is 20 units along -z from the stage. Inside the loop it is replaced
		// every frame by the spawn position at the projectile's height.
		var targetPosition
			= SingleInstance<BattleController>
			.Instance
			.CurrentStage
			.transform
			.position + Vector3.back * 20f;
		// Update target position with respect to the skill
		var skillBlkHole = (UltimateSkill_Blackhole)skill;

		// Lerps from the shoot point by timer / projectileFlyTime in unscaled time. With
		// projectileFlyTime 0.2 the projectile is halfway after 0.1 real seconds, and the step
		// that passes 0.2 lands it on the target.
		yield return new WaitUntil(() => {
			if (timer < projectileFlyTime)
			{
				// Update timer
				timer += Time.unscaledDeltaTime;
				// Update target position
				if (skillBlkHole != null)
				{
					// Recalculate target position
					targetPosition = skillBlkHole.SpawnPosition;
					// Update the target position
					targetPosition.y = fx_blackholeProjectile.transform.position.y;
				}
				// Update the position of the projectile
				fx_blackholeProjectile.transform.position
				= Vector3.Lerp(
						shootPoint.position,
						targetPosition,
						timer / projectileFlyTime
					);
				return false;
			}
			else
			{
				return true;
			}
		});

		// After it's done
		// Set it back to the parent so that it can be calle again in the future
		fx_blackholeProjectile.transform.SetParent(shootPoint);
		fx_blackholeProjectile.transform.localPosition = Vector3.zero;
		// Turn off projectile
		fx_blackholeProjectile.gameObject.SetActive(false);
		// Stop slow motion
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		// Spawn the blackhole
		if (skillBlkHole != null){
			skillBlkHole.SpawnBlackhole(skillBlkHole.SpawnPosition);
		}
		// Signal finish cast spell
		skill.CastSkillOver();
		// Move this character back to normal position
		timer = 0f;
		// Every frame:
		yield return new WaitUntil(()=>{
			// Lerping from the current rotation with a rising t eases the half-second turn, and
			// the step where t reaches 1 lands exactly on yaw 180.
			if (timer < 0.5f)
			{
				// Update timer
				timer += Time.unscaledDeltaTime;
				// Rotate back
				transform.rotation
					= Quaternion.Lerp(
						transform.rotation,
						Quaternion.Euler(0f, 180f, 0f),
						timer / 0.5f
				);
				return false;
			} else {
				return true;
			}
		});
    }
}

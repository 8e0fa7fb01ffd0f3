/*
 * Relays two animation events from the alien's spell animation to the HeroAlienSpellCaster in a
 * parent object. Reaching the aiming pose runs the skill, and the shooting frame launches the
 * projectile flight.
 */
using UnityEngine;

/// <summary>
/// Manage everything in HeroAlien's spell cast anim
/// </summary>
public class HeroAlienAnimCallback : HeroAnimCallback
{
	private HeroAlienSpellCaster alienSpellCaster;

	/// <summary>
	/// Only turn on the callback in Battle
	/// Otherwise turn it off to reduce the log file length.
	/// </summary>
	void Awake()
	{
		alienSpellCaster = GetComponentInParent<HeroAlienSpellCaster>();
		// Turn off outside BattleScene
		if (!GlobalGameController.currentScene.Equals("BattleScene") || alienSpellCaster == null)
		{
			this.enabled = false;
			return;
		}
	}

	/// <summary>
	/// Start Aiming
	/// </summary>
	public void OnStartAiming()
	{
		alienSpellCaster.ExecuteSkill();
	}

	/// <summary>
	/// Shooting a projectile
	/// </summary>
	public void OnShootingProjectile()
	{
		// The coroutine is started on the caster, so its lifetime follows that component rather
		// than this callback.
		alienSpellCaster.StartCoroutine(alienSpellCaster.ShootCoroutine());
	}
}

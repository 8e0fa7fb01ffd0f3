/*
 * Makes a target zombie "lost". It repeatedly spins it in place while fainted, and it can be
 * kicked to damage and knock down nearby zombies. The effect object is not a MonoBehaviour, so
 * Update starts both coroutines on the BattleController. Trigger runs every lost_interval seconds
 * and spins the target for faintDuration. OnKicked lengthens the current spin and starts an area
 * loop that pulses every 0.25 seconds. The isLost flag links them: it is set while a spin runs,
 * and clearing it in Trigger or Die ends both loops.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectLost : BattleEffect
{
	/// <summary>
	/// A value of 0 or less is replaced with 5 seconds in Start.
	/// </summary>
	public float lost_interval;

	private float lost_timer;

	private float faintDuration = 2f;
	// 单位转化为：degree / second
	private float rotateSpeed = 360f * 4;

	public float kicked_aoe_damageMultiplier = 0.8f;
	private CalculatedDamageData kicked_aoe_damageData;

	public float kicked_aoe_radius = 3f;

	private float faintTimer;
	public float kicked_aoe_faintDuration = 3f;

	private bool isKicked;

	private GameObject fx_whirlwind_prefab;
	private GameObject fx_whirlwind_instance;
	private GameObject fx_hitFx_prefab;

	private bool isLost;
	public bool IsLost
	{
		get
		{
			return isLost;
		}
	}

	public BattleEffectLost(Character _sender)
		: base()
	{
		genes = BattleEffectGenre.faint;

		attribute.name = BattleEffectName.lost;
		attribute.element = ElementType.None;

		sender = _sender;

		param.duration = 10f;	// 10 seconds
		dieOnTargetDeath = true;
	}

	#region life-time related
	public override void Start(GameObject _target)
	{
		base.Start(_target);

		if (lost_interval <= 0f)
			lost_interval = 5f;

		// timer limits the whole effect; lost_timer starts at 0.5 so the first spin begins half a
		// second after Start.
		timer = Duration;
		lost_timer = 0.5f;
		isLost = true;
		isKicked = false; // 直接把kick的状态归零

		// AOE damage is the sender's attack times 0.8, truncated, e.g. 45 becomes 36; 30
		// without a sender.
		if (sender != null)
			kicked_aoe_damageData.damage = (int)(sender.GetAttribute(CharacterAttributeName.Attack).CurrentValue * kicked_aoe_damageMultiplier);
		else
			kicked_aoe_damageData.damage = 30;

		// Unlike the antigravity effect, these prefab caches are per instance, so each new effect
		// object loads them again.
		if (fx_whirlwind_prefab == null)
		{
			fx_whirlwind_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("Particle_ZombieLostWind", PrefabsGenre.Particles));
		}

		if (fx_hitFx_prefab == null)
		{
			fx_hitFx_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("ZombieHitByNormalBall_1", PrefabsGenre.Particles));
		}
	}

	public override void Update()
	{
		base.Update();

		if (timer > 0f)
		{
			timer -= Time.deltaTime;
		}
		else if (timer < 0f)
		{
			timer = 0f;
			Die();
		}

		// Keeps the kick whirlwind one unit above the target while it exists.
		if (fx_whirlwind_instance != null && target != null)
			fx_whirlwind_instance.transform.position = target.transform.position + Vector3.up;


		// trigger coroutine
		if (lost_timer < 0f)
		{
			// Reloading the interval before starting the coroutine keeps spins lost_interval
			// seconds apart.
			lost_timer = lost_interval;
			SingleInstance<BattleController>.Instance.StartCoroutine(Trigger());
		}
		else
		{
			lost_timer -= Time.deltaTime;
		}
	}

	public override void Die()
	{
		base.Die();
		isLost = false; // 直接用isLost来判断END状态
	}
	#endregion

	private IEnumerator Trigger()
	{
		isLost = true;
		Vector3 dir = Random.insideUnitCircle;
		IFaintable faintable = target.GetComponent<IFaintable>();
		faintable.EnterFaint(faintDuration);
		faintTimer = faintDuration;
		Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
		// The spin stops when Die clears isLost, when the target is destroyed or deactivated, when
		// faintTimer runs out or when there is no Rigidbody.
		while (isLost && target != null && target.activeSelf && faintTimer > 0f && targetRigidbody != null)
		{
			// 如果目前已经不是在falling down状态了
			if (!faintable.IsFallDown)
			{
				// Rotation is applied through the Rigidbody each frame and only while the target
				// is not knocked down.
				Quaternion rot = target.transform.rotation * Quaternion.Euler(0, rotateSpeed * Time.deltaTime, 0);
				targetRigidbody.MoveRotation(rot);
			}
			faintTimer -= Time.deltaTime;
			yield return null;
		}

		// Clearing isLost here also ends a kick area loop still running in
		// DamageNearbyZombiesWhenKicked.
		isLost = false;
		isKicked = false; // kick效果能影响到的条件只可能在缠绕效果时间内。
		yield break;
	}

	private IEnumerator DamageNearbyZombiesWhenKicked()
	{

		if (fx_whirlwind_prefab != null)
		{
			fx_whirlwind_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_whirlwind_prefab, target.transform.position + Vector3.up, fx_whirlwind_prefab.transform.rotation);
		}

		WaitForSeconds waitForTick = new WaitForSeconds(0.25f);

		while (isLost && target != null && isActive)
		{
			// 间隔0.25秒
			var zombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
			for (int i = 0; i < zombies.Count; i++)
			{
				var obj = zombies[i];

				if (obj == target || obj == null)
					continue;

				float sqDistance = CustomMethods.GetSquaredHorizontalDistance(target.transform.position, obj.transform.position);

				// Compares squared horizontal distance with 3 × 3 = 9, avoiding a square root. A
				// zombie still in range on later ticks is knocked down and damaged again.
				if (sqDistance < kicked_aoe_radius * kicked_aoe_radius)
				{
					ExecuteEvents.Execute<IFaintable>(
						obj,
						null,
						(x, y) => x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random));

					ExecuteEvents.Execute<IOnAppyDamage>(
						obj,
						null,
						(x, y) => x.OnApplyDamage(kicked_aoe_damageData, true));						

					Vector3 impactPoint = obj.transform.position + Vector3.up;
					// Moves the hit effect from the victim's position toward the spinning target,
					// by the victim's height scale, so it appears on the side facing the
					// whirlwind.
					Vector3 YaxisDisplaced = target.transform.position - obj.transform.position; YaxisDisplaced.y = 0; YaxisDisplaced.Normalize();
					YaxisDisplaced = YaxisDisplaced * obj.transform.localScale.y;
					impactPoint = impactPoint + YaxisDisplaced;

					SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hitFx_prefab, impactPoint);
				}
			}

			yield return waitForTick;
		}

		// If the loop ended while the kick was still marked, the lost target itself is knocked
		// down too.
		if (isKicked)
		{
			ExecuteEvents.Execute<IFaintable>(
					target,
					null,
					(x, y) => x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random));

			isKicked = false;
		}

		if (fx_whirlwind_instance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_whirlwind_instance);
			fx_whirlwind_instance = null;
		}

		yield break;
	}

	// 被击飞的时候触发的状态效果
	public void OnKicked()
	{
		if (!isKicked)
		{
			isKicked = true;
			// Setting faintTimer to 4 seconds lengthens any spin already running in Trigger;
			// repeated kicks are ignored until isKicked is cleared.
			faintTimer = faintDuration * 2;
			ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(faintDuration));
			SingleInstance<BattleController>.Instance.StartCoroutine(DamageNearbyZombiesWhenKicked());
		}
	}
}

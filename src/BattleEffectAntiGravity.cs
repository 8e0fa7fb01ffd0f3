/*
 * Runs an antigravity physics effect on a zombie that can be stacked. Start caches the target's
 * Rigidbody and calls beginEffect. Each stack below the maximum makes the zombie hover higher with
 * its position and rotation frozen. At the maximum, and only when canLift is set, it is launched
 * upward with random spin. Update keeps a pooled bubble particle on the target and counts
 * customTimer down; when it expires, endEffect gives gravity back and routes the landing through
 * OnFallOnGround. The static events tell listeners when a zombie is lifted, dropped and lands at
 * full stack.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectAntigravity : BattleEffect
{
	public delegate void BattleEffectAntiGravity_OnLiftZombie(GameObject target);
	public delegate void BattleEffectAntiGravity_OnDropZombie(GameObject target);
	public delegate void BattleEffectAntiGravity_OnZombieLand(GameObject target);

	public static event BattleEffectAntiGravity_OnLiftZombie OnLiftZombie;
	public static event BattleEffectAntiGravity_OnDropZombie OnDropZombie;
	public static event BattleEffectAntiGravity_OnZombieLand OnZombieLand;

	/// <summary>
	/// Shared by every instance; while false, reaching the maximum stack level does not launch the
	/// zombie.
	/// </summary>
	public static bool canLift = false;

	// Antigravity particle and sound is received via Resources.
	static string particle_antigravity_path = GlobalGameAssetManager.GetResourcePath("Particle_AntigravityBubbleStart", PrefabsGenre.Particles);
	/// <summary>
	/// Static prefab caches are loaded once by the first constructor and shared by all instances
	/// until ClearReference nulls them.
	/// </summary>
	static GameObject particle_antigravity_prefab = null;

	static string particle_zombieLand_path = GlobalGameAssetManager.GetResourcePath("ParticleGenericPropExplode", PrefabsGenre.Particles);
	static GameObject particle_zombieLand_prefab = null;

	GameObject antigravityParticleInstance = null;

	float defaultDegree;
	float normalGravityMultiplier;

	/// <summary>
	/// Sets the base timer so high that customTimer, not timer, decides when the effect ends.
	/// </summary>
	float lifetime = 999999f;
	float defaultDuration = 10f;	// 10 seconds
	int defaultMaxStacks = 2;
	/// <summary>
	/// Hover height per stack level in world Y, e.g. stack level 1 places the zombie at y = 0.2.
	/// </summary>
	float defaultYPositionMultiplierPerStack = 0.2f;
	float customTimer;
	/// <summary>
	/// Cleared by endEffect; after that Update returns at once, so neither timer is counted down
	/// again.
	/// </summary>
	public bool antigravActive = true;

	Rigidbody targetRigidbody;

	public static bool talentElementalChaos = false;

	float pickedUpZombieOnFallDownFaintTime = 4f;
	int pickedUpZombieDamagePerStack = 2;
	float pickedUpZombieHealthPercentageDamage = 0.2f;

	float nearbyZombieHitRecoveryFaintTime = 1.5f;
	int nearbyZombieDamageAmount = 2;

	public BattleEffectAntigravity(Character _sender)
		: base()
	{
		attribute.name = BattleEffectName.antigravity;
		attribute.element = ElementType.None;

		sender = _sender;
		genes = BattleEffectGenre.physics;

		isStackable = true;
		maxStackLevel = defaultMaxStacks;

		// The null checks make only the first constructed instance, or the first one after
		// ClearReference, call Resources.Load.
		if (particle_antigravity_prefab == null)
			particle_antigravity_prefab = Resources.Load<GameObject>(particle_antigravity_path);
		if (particle_zombieLand_prefab == null)
			particle_zombieLand_prefab = Resources.Load<GameObject>(particle_zombieLand_path);
	}

	public override void ClearReference()
	{
		// Both fields are static, so this affects every instance; the next constructor reloads
		// them.
		particle_antigravity_prefab = null;
		particle_zombieLand_prefab = null;
	}

	#region life-time related
	public override void Start(GameObject _target)
	{
		base.Start(_target);

		// Cached before beginEffect, which reads it to change mass, drag, constraints and forces.
		targetRigidbody = _target.GetComponent<Rigidbody>();
		beginEffect(_target);
	}

	public override void Update()
	{
		if (!antigravActive)
		{
			return;
		}

		base.Update();

		if (antigravityParticleInstance != null)
		{
			if (target != null)
			{
				// Holds the bubble at half the target's height scale above its pivot, along the
				// target's own up axis.
				antigravityParticleInstance.transform.position = target.transform.position + target.transform.up * target.transform.localScale.y * 0.5f;
			}
			else
			{
				// If the target is gone, the particle goes back to the pool so it is not left
				// floating.
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(antigravityParticleInstance);
				antigravityParticleInstance = null;
			}
		}

		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			customTimer -= Time.deltaTime;
		}
		else if (timer < 0f)
		{
			timer = 0f;
			Die();
		}

		// customTimer is the real duration and was set from Duration in beginEffect; it expiring
		// drops the zombie.
		if (customTimer < 0f)
		{
			endEffect();
		}
	}
	#endregion

	public void beginEffect(GameObject _target)
	{
		antigravActive = true;
		// Props are not lifted; the effect ends at once.
		if (_target.CompareTag(GlobalSettings.tag_prop))
		{
			Die();
			return;
		}
		if (param.duration <= 0f)
			param.duration = defaultDuration;

		if (param.initDegree <= 0f)
			param.initDegree = defaultDegree;

		// Both timers are reset on every call, so each new stack also restarts the float duration.
		timer = lifetime;
		customTimer = Duration;

		if (OnLiftZombie != null)
			OnLiftZombie(target);

		// Below the maximum, the zombie hovers at stackLevel times 0.2 with X/Z movement and all
		// rotation frozen, so it cannot drift or tumble.
		if (stackLevel < MaxStackLevel)
		{
			applyPhysics(target);
			target.transform.position = new Vector3(target.transform.position.x, stackLevel * defaultYPositionMultiplierPerStack, target.transform.position.z);
			if (targetRigidbody != null)
			{
				//  僵尸不会抖动 了			
				targetRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;

			}
		}
		else if (stackLevel >= MaxStackLevel && canLift)
		{
			applyPhysics(target);

			if (targetRigidbody != null)
			{
				targetRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;

				// With initDegree 0 the lift is 200000 × 6.25 = 1,250,000 upward with light
				// torque, and applyPhysics gave drag 5. Otherwise it is 500,000 with drag 0 and
				// torque up to 200000 per axis.
				if (param.initDegree == 0f)
				{
					targetRigidbody.AddTorque(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 9000f);
					targetRigidbody.AddForce(Vector3.up * 200000f * 6.25f); // 让僵尸飞起来
				}
				else
				{
					targetRigidbody.AddForce(Vector3.up * 200000f * 2.5f);
					targetRigidbody.AddTorque(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 40000f * 5f);
				}
			}

			// antigravityParticleInstance was just spawned by applyPhysics, so its sound plays as
			// the zombie launches.
			SimpleAudioSourceLogic audioSource = antigravityParticleInstance.GetComponent<SimpleAudioSourceLogic>();
			if (audioSource != null)
				audioSource.PlayAudioClips();
		}
	}

	public void applyPhysics(GameObject obj)
	{
		// Returns the previous bubble to the pool before a new one is spawned, so restacking never
		// leaves an orphan particle.
		if (antigravityParticleInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(antigravityParticleInstance);
		}
		antigravityParticleInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_antigravity_prefab, target.transform.position);
		antigravityParticleInstance.transform.localScale = Vector3.one;

		// The faint lasts one second longer than the float, so the zombie stays disabled until it
		// has landed.
		ExecuteEvents.Execute<IFaintable>(obj, null, (x, y) => x.EnterFaint(customTimer + 1f));
		obj.GetComponent<ZombieAnimLogic>().OnAnimExplosion();

		if (targetRigidbody != null)
		{
			// Gravity is turned off, and angular drag is cleared so applied torque keeps spinning
			// the body.
			targetRigidbody.mass = 900f;
			targetRigidbody.angularDrag = 0f;
			targetRigidbody.useGravity = false;
			if (param.initDegree == 0f)
				targetRigidbody.drag = 5f;
			else
				targetRigidbody.drag = 0f;
		}

	}

    public void endEffect()
	{        
		antigravActive = false;
				
		IFaintable targetIFaintable = target != null ? target.GetComponent<IFaintable>() : null;
		
		if (target != null)
		{
			// Targets that accept physical effects are blown into the air and land through
			// OnFallOnGround. Others skip straight to the landing logic.
			if (targetIFaintable.CanAffectPhysicalEffect)
			{
				ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => { x.BlowIntoAir(1.5f, true, OnFallOnGround); });
				if (targetRigidbody != null)
				{
					// The very large mass and the downward velocity of 10 pull the body back to
					// the ground quickly once gravity is on again.
					targetRigidbody.mass = 9999999f;
					targetRigidbody.useGravity = true;
					targetRigidbody.velocity = Vector3.down * 10f;
					targetRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
				}
			}
            else
            {
				OnFallOnGround(target, target.GetComponent<CharacterPhysics>());
            }
		}

        if (OnDropZombie != null)
        {
			OnDropZombie(target);
		}

        if (antigravityParticleInstance != null)
		{
			// Plays the bubble's clips through the shared FX audio source before the particle
			// returns to the pool.
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, antigravityParticleInstance.GetComponent<SimpleAudioSourceLogic>().clips, false);
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(antigravityParticleInstance);
			antigravityParticleInstance = null;
		}
	}

	public override void Die()
	{
		if (antigravityParticleInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(antigravityParticleInstance);
			antigravityParticleInstance = null;
		}
		base.Die();
	}

    void onHeroChange(Hero theHero)
    {
		if (talentElementalChaos)
        {
			BasicParam param = new BasicParam();
			param.duration = TalentPassive_Alien_ElementalChaos.duration;
			param.initDegree = 0;
			param.isInfected = true;

			BattleEffect battleEffect = new BattleEffect();

			switch (theHero.Element)
			{
				case ElementType.Fire:
					battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, sender);
					break;
				case ElementType.Water:
					battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, sender);
					break;
				case ElementType.Electricity:
					battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, sender);
					break;
				case ElementType.Nature:
					battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, sender);
					break;

			}

			battleEffect.param = param;
			ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(battleEffect, false));

			customTimer = 0;
			endEffect();
		}
    }

	/// <summary>
	/// Landing callback: stands the zombie upright, keeping only its yaw. It freezes vertical
	/// position and tilt and adds heavy damping. A full-stack landing spawns the impact particle
	/// and raises OnZombieLand. It then resets the stack level to 0.
	/// </summary>
	void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
	{
		go.transform.localEulerAngles = new Vector3(0, go.transform.localEulerAngles.y, 0f);
		if (targetRigidbody != null)
		{
			targetRigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			targetRigidbody.mass = 999f;
			targetRigidbody.drag = 10f;
			targetRigidbody.angularDrag = 10f;
		}

		if (stackLevel >= MaxStackLevel)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
				particle_zombieLand_prefab,
				go.transform.position);

			if (OnZombieLand != null)
				OnZombieLand(go);
		}

		stackLevel = 0;

		CharacterPhysics cp = go.GetComponent<CharacterPhysics>();
		if(cp != null)
		{
            // Clears the callback so a later fall does not run this landing logic again.
            cp.delegateOnFallOnGround = null;
		 		 
			IHealth targetIHealth = go.GetComponent<IHealth>();
			// A zombie that died while airborne is only made to disappear once it is on the
			// ground.
			if (targetIHealth.IsDead)
			{
				ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
			}
		}
	}

	public override void AddStack(int level = 1)
	{
		if (!isStackable)
		{
			return;
		}
		// Below the cap, each stack raises the level and reruns beginEffect, e.g. level 1 to 2
		// with a cap of 2 takes the launch branch. At the cap, only the float time is refreshed.
		if (stackLevel < maxStackLevel)
		{
			stackLevel++;
			beginEffect(target);
		}
		else
		{
			customTimer = Duration;
		}
	}
}

/*
 * Drives one pinball through a battle: it damages, pushes and stuns what it hits, tracks whether
 * the current shot is still a direct shot, spawns clone balls, and handles leaving the play area.
 * Pooled balls are set up by Init, get their hooks in OnEnable, and are reset in OnDisable. Unity
 * collision and trigger callbacks feed ApplyDamageToTarget and the ball modifier, and they raise
 * the static and per-instance hit events. Clones sit in the main ball's clones list. OnDisappear
 * raises the static OnBallDisappear, which every active ball listens to, so the owning main ball
 * drops a vanished clone from its list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballGameLogic : MonoBehaviour, IHasOwner<Character>, IPinballOnRetrieved, ISetClone, IElemental
{
	/// <summary>
	/// Scales the hero's power-up tier for clones in CloneBall: tier 5 becomes max(1, ceil(1.5)) =
	/// 2, and tier 1 becomes max(1, ceil(0.3)) = 1.
	/// </summary>
	public const float cloneBallPowerupTierMultiplier = 0.3f;
	public BallModifier m_Modifier;
	public GameObject particle_prop_bounce_prefab;
	public GameObject particle_zombie_bounce_prefab;
	public GameObject particle_ball_disappear;
	public GameObject particle_ball_switch;
	public bool immuneToGroundSurface;
	protected PinballPhysicalLogic pinballPhysics;
	protected string m_Name;

	protected GameObject m_Prefab;

	protected Collider m_Collider;

	protected List<PinballGameLogic> clones;

	/// <summary>
	/// Counts current contacts per ground-surface ID, so overlapping colliders of one surface count
	/// as a single surface until every contact has ended.
	/// </summary>
	protected Dictionary<string, int> contactedGroundSurfaceDictionary;

	protected Rigidbody m_Rigidbody;

	protected bool initialized;

	protected bool isClone;

	/// <summary>
	/// Set to Time.time in Awake and on every enemy hit by collision or trigger.
	/// </summary>
	protected float lastHitZombieTime;

	protected bool isBallifyClone;

    [Header("Push Zombie")]
    public const float pushZombieForceOnExecute = 2800000f;
    /// <summary>
    /// Base force for pushing a live enemy when the ball hits it on the ground, scaled the same way
    /// as pushZombieForceOnExecute.
    /// </summary>
    public const float pushZombieForceOnHit = 1000000f;
    [Header("Damage")]
    public DamageCalculator.Param damageParam;
    [HideInInspector]
    public bool dealOutOfBoundDamageAsClone = false;
    
	public delegate void onPinballHitTarget(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot);

    public delegate void onPinballMissDirectShoot(PinballGameLogic pinball);

    /// <summary>
    /// Triggers when a pinball ball is activated.
    /// If the pinball was instantiated on awake, the ball will be spawned before the game starts, so the battle controller will miss this event.
    /// Each time the pinball is reused from the pool, the event will also be emitted.
    /// </summary>
    public static event Action<PinballGameLogic> OnBallActivated;

    public static event Action<PinballGameLogic> OnBallRetrieved;

    public static event Action<PinballGameLogic> OnBallDisappear;

    public static event Action<PinballGameLogic> OnBallOutOfBounds;

    public static event Action<PinballGameLogic> OnBallifyBallOutOfBounds;

    public static event onPinballMissDirectShoot OnBallMissDirectShoot;

    public static event onPinballHitTarget OnBallHitObject;

	public Action<PinballGameLogic> delegateOnBallActivated;

	public Action<PinballGameLogic> delegateOnBallDisappeared;
	public Action<PinballGameLogic> delegateOnBallRetrieved;
	public onPinballHitTarget delegateOnBallHitObject;

	public Action<PinballGameLogic, PinballGameLogic> delegateOnCloneBallSpawned;

	public Action<PinballGameLogic, PinballGameLogic> delegateOnCloneBallDisappear;

	protected float damageMultiplier = 1;

	/// <summary>
	/// A value above zero means the shot is still direct. A shot starts at 2, so a ball may glance
	/// off one bounce object and still count as direct; the second such hit ends the direct shot.
	/// </summary>
	protected int directShootEnergy = 2;

	protected bool dontDestroyOnDisappear = true;

	protected bool symbiosisWithMainball = true;

	protected float borderY = -20;

	protected int lastBallHitFrame = 0;

	public bool triggerBallModifierHitOnCollision = true;

	/// <summary>
	/// One reused damage record. Only its damage field is rewritten on each out-of-bound hit.
	/// </summary>
	protected CalculatedDamageData outOfBoundDamage = CalculatedDamageData.One;

	public float DamageMultiplier
	{
		get
		{
			return damageMultiplier;
		}
		set
		{
			// Negative values are clamped to zero. ApplyDamageToTarget still raises any nonzero
			// damage to at least 1.
			damageMultiplier = Mathf.Max(value, 0);
		}
	}

	public float LastHitZombieTime
	{
		get
		{
			return lastHitZombieTime;
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PinballGameLogic"/> is direct shoot.
	/// 是否為直接射擊（非彈牆彈出之狀態）
	/// </summary>
	/// <value><c>true</c> if is direct shoot; otherwise, <c>false</c>.</value>
	public bool IsDirectShoot
	{
		get
		{
			return directShootEnergy > 0;
		}
		set
		{
			if (value)
			{
				directShootEnergy = 2;
			}
			else
			{
				directShootEnergy = 0;
			}
		}
	}
	public void ConsumeDirectShoot(int amount)
	{
		// Subtracts with no floor, so the energy can go below zero; IsDirectShoot treats any value
		// at or below zero as false.
		directShootEnergy -= amount;
	}

	public void ResetDirectShootEnergy()
	{
		directShootEnergy = 0;
	}

	public bool DontDestroyOnDisappear
	{
		get
		{
			return dontDestroyOnDisappear;
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PinballGameLogic"/>
	/// retrieve when out of bound.
	/// </summary>
	/// <value><c>true</c> if retrieve when out of bound; otherwise, <c>false</c>.</value>
	public bool retrieveWhenOutOfBound { get; set; }


	public bool disappearWhenSwithHero { get; set; }

	public bool IsClone
	{
		get
		{
			// Ballify clones count as clones here, but the isClone checks elsewhere in this class
			// see only the plain clone flag.
			return isClone || isBallifyClone;
		}
	}
    public bool IsBallifyClone
    {
        get
        {
            return isBallifyClone;
        }
    }
	public bool IsSymbiosisWithMainball
	{
		get
		{
			return symbiosisWithMainball;
		}
	}

	public Dictionary<string,int> ContactedGroundSurfaceDictionary
	{
		get
		{
			return contactedGroundSurfaceDictionary;
		}
	}


	public float BorderX
	{
		get
		{
			return SingleInstance<BattleController>.Instance.CurrentStage.BallZone.left;
		}
	}

	public float BorderZMin
	{
		get
		{
			// The z bounds widen the stage's ball zone by 50 units on each side before a ball
			// counts as out of bounds.
			return SingleInstance<BattleController>.Instance.CurrentStage.BallZone.RightTopPoint.z - 50;
		}
	}

	public float BorderZMax
	{
		get
		{
			return SingleInstance<BattleController>.Instance.CurrentStage.BallZone.leftBottomPoint.z + 50;
		}
	}

	/// <summary>
	/// The cloned balls of this instance. If this instance is a clone, the cloned balls list will be empty.
	/// </summary>
	/// <value>The clone ball list.</value>
	public List<PinballGameLogic> CloneBallList
	{
		get
		{
			return clones;
		}
	}

	public void Init(SpawnPinballParam param)
	{
		m_Name = param.name;
		m_Prefab = param.prefab;

        // ExecuteEvents sends to every component on this object that has the interface, so other
        // components see the clone flag and owner too. SetOwner also passes the owner's element on
        // through IElemental.
        ExecuteEvents.Execute<ISetClone>(gameObject, null, (x, y) => x.SetClone(param.isClone));
        isBallifyClone = param.isBallifyClone;
        dontDestroyOnDisappear = param.dontDestroyOnDisappear;
        ExecuteEvents.Execute<IHasOwner<Character>>(gameObject, null, (x, y) => x.SetOwner(param.owner));
		transform.SetParent(param.parent);
		symbiosisWithMainball = param.symbiosisWithMainball;
		// Lands on the ground before initialized is set, so the ball starts grounded when the
		// spawn asks for it.
		if (param.onGround)
		{
			GetComponent<PinballPhysicalLogic>().LandOnGround();
		}
		// OnEnable raises the static OnBallActivated only after this flag is set, so a ball
		// enabled before Init skips the global event.
		initialized = true;
	}

	public GameObject GetBounceFxOfLayer(int layer)
	{
		if (CustomMethods.HasLayer(layer, GlobalSettings.enemyLayer))
		{
			return particle_zombie_bounce_prefab;
		}
		return particle_prop_bounce_prefab;
	}

	protected virtual void OnEnable()
	{
		directShootEnergy = 0;
		// The same handler is removed in OnDisable. A new delegate for the same method and target
		// compares equal, so the removal finds it.
		BattleController.OnBattleOverCallbackList.Add(new Action<int, bool>(HandleOnBattleOver));
		// Every active ball subscribes, so any ball that disappears reaches the main ball that may
		// hold it as a clone.
		OnBallDisappear += PinballGameLogic_OnBallDisappear;
		HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;
		// The per-instance hook fires on every enable, including the first one before Init.
		if (delegateOnBallActivated != null)
		{
			delegateOnBallActivated.Invoke(this);
		}
		if (initialized && OnBallActivated != null)
		{
			OnBallActivated(this);
		}
	}

	protected virtual void OnDisable()
	{
		BattleController.OnBattleOverCallbackList.Remove(new Action<int, bool>(HandleOnBattleOver));
		OnBallDisappear -= PinballGameLogic_OnBallDisappear;
		HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;
		// Resets state that skills or clone spawns may have changed, so a pooled ball comes back
		// clean on its next spawn.
		gameObject.layer = LayerMask.NameToLayer("Pinball");
		isBallifyClone = false;
		ClearGroundSurface();
		retrieveWhenOutOfBound = true;
		disappearWhenSwithHero = true;
	}

	protected virtual void OnDestroy()
	{

	}

	/// <summary>
	/// Init before BattleController awake, which means other classes should not get values in this class after BattleController "firstAwake" is finished.
	/// </summary>
	protected virtual void Awake()
	{
		// Collections and cached components are built here, before any Init or collision can use
		// them.
		contactedGroundSurfaceDictionary = new Dictionary<string, int>();
		clones = new List<PinballGameLogic>();
		m_Collider = GetComponent<Collider>();
		m_Rigidbody = GetComponent<Rigidbody>();
		pinballPhysics = GetComponent<PinballPhysicalLogic>();
		retrieveWhenOutOfBound = true;
		disappearWhenSwithHero = true;

		// A ball must not carry an EffectableObject. One found on the prefab is logged and removed
		// at runtime.
		EffectableObject effectableObject = GetComponent<EffectableObject>();
		if (effectableObject != null)
		{
			Debug.LogError(name + " has an effectable on it, which is not allowed. Please destroy the component in the prefab.");
			Component.Destroy(effectableObject);
		}
		lastHitZombieTime = Time.time;
	}

	protected virtual void Update()
	{


		// Out-of-bound checks run only while a stage is active and the rigidbody is simulated, so
		// a kinematic ball, such as one held in place, is never treated as lost.
		if (m_Rigidbody.isKinematic || SingleInstance<BattleController>.Instance == null || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
		{
			return;
		}
		if (!SingleInstance<BattleController>.Instance.InCinematic && IsBallOutOfBound)
		{
			OnBallOutOfBound();
		}
	}

	protected void CreateSwitchBallParticle()
	{
		// Parents the effect with worldPositionStays false, so the zero position becomes the
		// ball's own center.
		GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_ball_switch, Vector3.zero, Quaternion.identity);
		go.transform.SetParent(transform, false);
	}

	public void OnShoot()
	{
		directShootEnergy = 2;
	}

	/// <summary>
	/// Uses battle controller's factors. Override this if you need other out of bound effects.
	/// </summary>
	public virtual void OnBallOutOfBound(bool doDamage = true)
	{
		// The hero takes damage only from a main ball, or from a clone flagged
		// dealOutOfBoundDamageAsClone, and only after the stage has run for more than 5 seconds.
		if (doDamage)
		{
			if (!isClone || dealOutOfBoundDamageAsClone) 
			{
				if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage && Time.time - SingleInstance<BattleController>.Instance.CurrentStage.StageBeginTime > 5)
				{
					// Damage is the larger of the controller's flat value and 10% of the hero's
					// max HP. For example, a flat value of 30 and max HP of 500 give max(30, 50) =
					// 50.
					outOfBoundDamage.damage = Mathf.Max(SingleInstance<BattleController>.Instance.pinballOutOfBoundDamageMultiplier, Mathf.RoundToInt(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<IHealth>().MaxHP * 0.1f));
					ExecuteEvents.Execute<IOnAppyDamage>(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null, (x, y) => x.OnApplyDamage(outOfBoundDamage, true));
				}
			}
		}

		// A main ball raises OnBallOutOfBounds and stays active, leaving retrieval to subscribers;
		// with retrieval off it disappears. A plain clone always disappears, and a ballify clone
		// raises its own event.
		if (!isClone)
		{
			if (retrieveWhenOutOfBound)
			{
				if (OnBallOutOfBounds != null)
				{
					OnBallOutOfBounds(this);
				}
			}
			else
			{
				OnDisappear();
			}
		}
		else if (!isBallifyClone)
		{
			OnDisappear();
		}
		else
		{
			if (OnBallifyBallOutOfBounds != null)
			{
                OnBallifyBallOutOfBounds(this);
			}
		}
	}

	/// <summary>
	/// Ends the direct shot and any modifier fever. A main ball takes its symbiotic clones down
	/// with it, while a clone simply disappears.
	/// </summary>
	public virtual void OnRetrieved()
	{
		directShootEnergy = 0;
		if (m_Modifier != null && m_Modifier.InFever)
		{
			m_Modifier.ExitFever();
		}
		if (!isClone)
		{
			ClearClones();
		}
		else
		{
			OnDisappear();
		}
		ClearGroundSurface();
        if (OnBallRetrieved != null)
        {
            OnBallRetrieved(this);
        }
	}

	public virtual void OnDisappear()
	{
		if (m_Modifier != null && m_Modifier.InFever)
		{
			m_Modifier.ExitFever();
		}
		// The disappear effect spawns only when a cannon exists and is not active; with no cannon
		// there is no effect.
		CannonLogic cannon = SingleInstance<BattleController>.Instance.Cannon;
		if (cannon != null && !cannon.IsActivated)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_ball_disappear, transform.position, particle_ball_disappear.transform.rotation);
		}
		ClearGroundSurface();
        // Other balls hear this static event and call RemoveClone, so the owning main ball drops
        // this ball before it is deactivated.
        if (OnBallDisappear != null)
        {
            OnBallDisappear(this);
        }
		if (delegateOnBallDisappeared != null)
		{
			delegateOnBallDisappeared.Invoke(this);
		}
		if (!isClone)
		{
			ClearClones();
		}
		else
		{
			// Destroy runs at the end of the frame, so the SetActive call below still runs on the
			// clone.
			if (!dontDestroyOnDisappear)
			{
				Destroy(gameObject);
			}
		}

		gameObject.SetActive(false);
	}

	public void AddClone(PinballGameLogic clone) {
		// Duplicates are ignored, so the spawn hook fires at most once for each clone.
		if (!clones.Contains(clone))
		{
			clones.Add(clone);

			if (delegateOnCloneBallSpawned != null)
			{
				delegateOnCloneBallSpawned(this, clone);
			}
		}
	}

	public void RemoveClone(PinballGameLogic clone) {
		// Clones flagged dontDestroyOnDisappear stay in the list after they disappear, so the same
		// pooled instance can be counted again.
		if (clone.dontDestroyOnDisappear)
		{
			return;
		}
		else if (clones.Contains(clone))
		{
			clones.Remove(clone);
			if (delegateOnCloneBallDisappear != null)
			{
				delegateOnCloneBallDisappear(this, clone);
			}
		}
	}
	public void ClearClones() {
		if (clones == null)
			return;
		// Walks backward because each OnDisappear raises OnBallDisappear, which can remove that
		// clone from this list during the loop. Null entries and clones that don't share the main
		// ball's life are skipped.
		for (int i = clones.Count - 1; i >= 0; i--)
		{
			if (clones[i] == null || !clones[i].IsSymbiosisWithMainball)
				continue;
				clones[i].OnDisappear();
		}
	}

	public virtual bool IsBallOutOfBound
	{
		get
		{
			Vector3 pos = transform.position;
			// Only z and y are tested. A ball counts as out when it falls below borderY (-20) or
			// leaves the widened z range.
			if (pos.z > BorderZMax || pos.z < BorderZMin || transform.position.y < borderY)
			{
				return true;
			}
			return false;
		}
	}



	public int AddGroundSurfaceObject(IGroundSurface surface)
	{
		// Immune balls record nothing and always report 0 contacts.
		if (immuneToGroundSurface)
			return 0;
		if (!contactedGroundSurfaceDictionary.ContainsKey(surface.ID))
		{
			contactedGroundSurfaceDictionary.Add(surface.ID, 0);
		}
		// The increment happens inside the dictionary, and the method returns the new count, so
		// the first contact with a surface returns 1.
		contactedGroundSurfaceDictionary[surface.ID]++;
		return contactedGroundSurfaceDictionary[surface.ID];
	}

	public int RemoveGroundSurfaceObject(IGroundSurface surface)
	{
		if (contactedGroundSurfaceDictionary.ContainsKey(surface.ID))
		{
			// Decrements, then floors at 0, so extra removals never go negative. Unknown IDs
			// return 0.
			contactedGroundSurfaceDictionary[surface.ID]--;
            if (contactedGroundSurfaceDictionary[surface.ID] < 0)
            {
                contactedGroundSurfaceDictionary[surface.ID] = 0;   
            }
			return contactedGroundSurfaceDictionary[surface.ID];
		}
		return 0;
	}

	public void ClearGroundSurface()
	{
		contactedGroundSurfaceDictionary.Clear();
	}

	public virtual void ApplyDamageToTarget(GameObject _target)
	{
		if (_target == null)
			return;
		// The damage record stays empty and the method returns early when the target has no
		// IDamagable or can't be damaged by the player.
		CalculatedDamageData damageData = CalculatedDamageData.Empty;
		damageData.source = this.gameObject;
		var damagable = _target.GetComponent<IDamagable>();
		if (damagable != null && damagable.IsDamagableToPlayer)
		{
			if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(_target))
			{
				var target = _target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
				// Damage is always calculated with the player's current hero as attacker, not this
				// ball's owner. The target's Character is used when the target exposes one.
				damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, target, 1, gameObject, damageParam);
			}
			else
			{
				damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null, 1, gameObject, damageParam);
			}
		}
		else
		{
			return;
		}

		if (m_Modifier != null)
		{
			// The modifier adjusts damage before the bullseye, combo, item and multiplier bonuses,
			// so those bonuses build on the adjusted value.
			m_Modifier.DecorateDamageToTarget(ref damageData, _target);
		}


		if (IsDirectShoot && damageData.elementEffect != Relation.weak)
		{
			damageData.isBullseye = true;
			// The bonus factor shrinks as base damage grows and is clamped to 1..10. With a
			// controller value of 2: base 200 gives 2*800/1000 = 1.6, adding 320 damage, while
			// base 800 gives 1.0, adding 800. A weak elemental match gets no bullseye.
			float bullsEyeMultiplier = Mathf.Clamp(SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.CurrentValue * 800f / (damageData.baseDamage + 800f), 1, 10f);
			damageData.damage += Mathf.RoundToInt(damageData.baseDamage * bullsEyeMultiplier);
		}
		// The combo bonus truncates. Damage 1000 with a multiplier of 0.25 adds 250.
		damageData.damage += (int)(damageData.damage * SingleInstance<BattleController>.Instance.comboManager.ExtraAttackMultiplier.CurrentValue);
		// 計算中途如果有特殊道具，可以在這裡面加入計算:

		if (PrebattleItemAttackBuff.damageBonus > 0 && CustomMethods.HasLayer(_target, GlobalSettings.enemyLayer))
		{	
			damageData.damage += PrebattleItemAttackBuff.damageBonus;
			PrebattleItemAttackBuff.spawnFX(_target);
			SingleInstance<PinballUtility>.Instance.CameraShake(0.1f,0.2f,30);
		} 

		if (!CustomMethods.CompareFloat(damageMultiplier, 1f))
		{
			// Applied last, with a floor of 1, so a small multiplier never turns a hit into zero
			// damage.
			damageData.damage = Mathf.Max(1, Mathf.RoundToInt(damageData.damage * damageMultiplier));
		}
		if (damageData.damage > 0)
		{
			ExecuteEvents.Execute<IOnAppyDamage>(_target, null, (x, y) => x.OnApplyDamage(damageData, true));
		}
		// An enemy killed by a ball that is on the ground is knocked away from the ball's recent
		// position, horizontally, with an upward tilt of 0.5 added after normalizing.
		if (CustomMethods.HasLayer(_target, GlobalSettings.enemyLayer) && pinballPhysics.IsOnGround)
		{
			var targetHealthManager = _target.GetComponent<IHealth>();
			if (targetHealthManager.IsDead)
			{
				Vector3 moveDir = _target.transform.position - pinballPhysics.LastestPastFrame;
				moveDir.y = 0;
				moveDir.Normalize();
				moveDir.y = 0.5f;
				// Force is base times mass clamped to 0.5..1.5 times speed/65, with speed/65
				// floored at 0.4. Mass 1 at speed 130 gives 2,800,000 * 1 * 2 = 5,600,000.
				float f = pushZombieForceOnExecute * Mathf.Clamp(m_Rigidbody.mass, 0.5f, 1.5f) * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.4f);
				// The enemy's collider is toggled and its rigidbody freed before the force, so the
				// corpse can actually be moved by it.
				ExecuteEvents.Execute<CharacterPhysics>(_target, null, (x, y) => x.ToggleCollider(true));
				ExecuteEvents.Execute<CharacterPhysics>(_target, null, (x, y) => x.FreeRigidboy());
				Rigidbody targetRigidbody = _target.GetComponent<Rigidbody>();
				if (targetRigidbody != null)
				{
					targetRigidbody.AddForce(moveDir * f);
				}
			}

		}
	}

	public PinballGameLogic CloneBall(bool cloneModifier = true, bool clonePowerup = true, bool _symbiosisWithMainball = true, bool _dontDestroyOnDisappear = false)
	{
		GameObject ball = null;

		// The clone spawns at this ball's position and rotation, with no parent, sharing this
		// ball's owner.
		SpawnPinballParam spawnParam = new SpawnPinballParam
		{
			name = this.m_Name,
			prefab = this.m_Prefab,
			position = this.transform.position,
			rotation = this.transform.rotation.eulerAngles,
			parent = null,
			isClone = true,
			owner = this.m_Owner,
			symbiosisWithMainball = _symbiosisWithMainball,
			dontDestroyOnDisappear = _dontDestroyOnDisappear
		};

		ball = Singleton<PinballPool>.Instance.Spawn(spawnParam);


		PinballGameLogic pinballGameLogic = ball.GetComponent<PinballGameLogic>();
		if (cloneModifier && m_Modifier != null)
		{
			try
			{
				SkillMetaData _skillMeta = this.m_Modifier.SkillMeta;

				// The clone gets a new modifier of the same skill ID and level. If the hero is in
				// fever, the clone enters fever too, with the same 99 used by the fever handler.
				pinballGameLogic.m_Modifier = (BallModifier)Singleton<SkillPool>.Instance.GetSkillLogicInstance(_skillMeta.ID, pinballGameLogic.transform, _skillMeta.Level);
				pinballGameLogic.m_Modifier.SetOwner(m_Owner);
				if (SingleInstance<BattleController>.Instance.feverManager.InFever)
				{
					pinballGameLogic.m_Modifier.EnterFever(99f);
				}
			}
			catch
			{
				// Any failure while copying the modifier is logged and does not stop the clone
				// from spawning.
				Debug.LogErrorFormat("Failed to clone the ball modifier from the ball: {0}", name);
			}
		}
		else
		{
			pinballGameLogic.m_Modifier = null;
		}

		if (clonePowerup)
		{
			PowerUp powerup = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyPowerup;

			if (powerup != null)
			{
				// A new power-up of the same genre as the hero's is attached to the clone at a
				// reduced tier (see cloneBallPowerupTierMultiplier).
				PowerUp _powerup = SingleInstance<BattleController>.Instance.powerupManager.GetPowerupInstance(powerup.MyAttributes.genre);

				if (_powerup != null)
				{
					_powerup.OnEnter(pinballGameLogic);
					_powerup.SetActive(true);
					_powerup.SetTier(Mathf.Max(1, Mathf.CeilToInt(powerup.Tier * cloneBallPowerupTierMultiplier)));
				}

			}
		}

		// Registering the clone lets ClearClones and the clone-spawn hook reach it.
		AddClone(pinballGameLogic);
		return pinballGameLogic;
	}
    
    public PinballGameLogic CloneBallNoModifierNoPowerup()
    {
        // The ballify clone is not added to this ball's clones list, so ClearClones never removes
        // it.
        var param = new SpawnPinballParam
        {
            name = m_Name,
            prefab = m_Prefab,
            parent = null,
            isClone = true,
            isBallifyClone = true,
            owner = m_Owner
        };

        GameObject ball = Singleton<PinballPool>.Instance.Spawn(param);
        return ball.GetComponent<PinballGameLogic>();
    }

	public void SpawnBounceFx(GameObject target, Vector3 position)
	{
		GameObject fx = GetBounceFxOfLayer(1 << target.layer);
		if (fx != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx, position, Quaternion.identity, null);
		}
	}

	protected virtual void OnCollisionEnter(Collision other)
	{
		bool enemyDirectShootHit = false;
		// Objects without IBallHit, such as walls or the ground, end a direct shot and reset the
		// combo. Blocking, flipper and ground layers are exempt.
		if (!ExecuteEvents.CanHandleEvent<IBallHit>(other.gameObject))
		{
			if (m_Modifier != null && triggerBallModifierHitOnCollision)
			{
				m_Modifier.HitTarget(other.gameObject);
			}
			if (IsDirectShoot && !CustomMethods.HasLayer(other.gameObject, GlobalSettings.blockBallOnlyLayer | GlobalSettings.blockBallLayer | GlobalSettings.flipperLayer | GlobalSettings.groundLayer))
			{
				directShootEnergy = 0;
                if (OnBallMissDirectShoot != null)
                {
                    OnBallMissDirectShoot(this);
                }
                
                SingleInstance<BattleController>.Instance.comboManager.ResetCombo();

			}
		}
		else
		{
			// Stamps the hit frame so OnCollisionStay waits 15 frames before replaying this
			// contact.
			lastBallHitFrame = Time.frameCount;
			NormalBounceLogic bounceLogic = other.gameObject.GetComponent<NormalBounceLogic>();
			// The bounce object decides from the contact point whether this hit counts. Uncounted
			// hits fall through to the branches below.
			if (bounceLogic != null && bounceLogic.CheckBallHitModifier(m_Collider, other.contacts[0].point))
			{
				ExecuteEvents.Execute<IBallHit>(other.gameObject, null, (x, y) => x.OnBallHit(m_Collider, other.contacts[0].point));
				if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(other.gameObject))
				{
					ApplyDamageToTarget(other.gameObject);
				}
				if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
				{
					IFaintable faint = other.gameObject.GetComponent<IFaintable>();
					lastHitZombieTime = Time.time;
					// A grounded ball pushes a stunnable enemy only when the enemy's hit degree is
					// below missile_big. Force is scaled as in ApplyDamageToTarget: mass 1 at
					// speed 13 gives 1,000,000 * 1 * 0.4 = 400,000.
					if (pinballPhysics.IsOnGround && faint != null && faint.MyHitDegree < HitDegree.missile_big)
					{
						Vector3 moveDir = other.transform.position - pinballPhysics.LastestPastFrame;
						moveDir.y = 0;
	                    Vector3 newManZpos = other.transform.position;
	                    // The push is skipped when the enemy is within 5 z-units of ShipStim and
	                    // the push points forward, which leaves enemies right at that line in
	                    // place.
	                    if (Mathf.Abs(newManZpos.z - SingleInstance<BattleController>.Instance.ShipStim.transform.position.z) > 5 || Vector3.Dot(moveDir, Vector3.forward) < 0)
	                    {
	                        moveDir.Normalize();
	                        var f = pushZombieForceOnHit * Mathf.Clamp(m_Rigidbody.mass, 0.5f, 1.5f) * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.4f);
	                        Rigidbody targetRigidbody = other.gameObject.GetComponent<Rigidbody>();
	                        if (targetRigidbody != null)
	                        {
	                            targetRigidbody.AddForce(moveDir * f);
	                        }
	                    }
					}
					// Every enemy hit counted here puts the enemy into a 0.75-second heavy hit
					// recovery, grounded ball or not.
					ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.75f, HitDegree.heavy, HitAnimWay.normal, true));
				}
				else if (IsDirectShoot)
				{
					// A counted hit on a non-enemy uses one unit of energy. Going from 2 to 1
					// keeps the direct shot; going from 1 to 0 reports a miss and resets the
					// combo.
					directShootEnergy--;
					if (!IsDirectShoot)
					{
	                    if (OnBallMissDirectShoot != null)
	                    {
	                        OnBallMissDirectShoot(this);
	                    }
						SingleInstance<BattleController>.Instance.comboManager.ResetCombo();
					}
				}

				// And also need to trigger the ball modifier's hit target.
	            if (m_Modifier != null && triggerBallModifierHitOnCollision)
	            {
	                m_Modifier.HitTarget(other.gameObject);
	            }

				// An enemy hit leaves the energy untouched above, so a direct shot that reaches an
				// enemy is counted, shakes the camera with strength 0.5*max(speed/65, 0.2), and
				// then ends.
				if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && IsDirectShoot)
				{
					enemyDirectShootHit = true;
					directShootEnergy = 0;
					SingleInstance<PinballUtility>.Instance.CameraShake(0.5f * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.2f), 0.5f, 30);
					SingleInstance<BattleController>.Instance.directShoot++;
				}
			}
			else if (m_Modifier != null && m_Modifier.ignoreNormalBounceBallHitModifier)
			{
				m_Modifier.HitTarget(other.gameObject);

				if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && IsDirectShoot)
				{
					enemyDirectShootHit = true;
					directShootEnergy = 0;
					SingleInstance<PinballUtility>.Instance.CameraShake(0.5f * Mathf.Max(pinballPhysics.LastVelocity.magnitude / 65f, 0.2f), 0.5f, 30);
					SingleInstance<BattleController>.Instance.directShoot++;
				}
			}
			else
			{
				// Uncounted bounce hits use one unit of energy but never raise the miss event or
				// reset the combo.
				ConsumeDirectShoot(1);
			}

			if (delegateOnBallHitObject != null)
			{
				// Both hit events pass whether this contact was a direct hit on an enemy, not the
				// current IsDirectShoot value.
				delegateOnBallHitObject(this, other.gameObject, other.contacts[0].point, enemyDirectShootHit);
			}
			if (OnBallHitObject != null)
			{
				OnBallHitObject(this, other.gameObject, other.contacts[0].point, enemyDirectShootHit);
			}
		}

		// In fever, hard bounces off non-enemy, non-destructible objects shake the camera. A
		// bounce is hard when the angle between velocity and the contact normal exceeds 45 degrees
		// and the speed exceeds 15.
		if (m_Modifier != null && m_Modifier.InFever)
		{
			if (!CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer) && !CustomMethods.HasLayer(other.gameObject, GlobalSettings.destructable))
			{
				var r = GetComponent<Rigidbody>();
				float a = Vector3.Angle(r.velocity, other.contacts[0].normal);
				if (a > 45)
				{
					if (r.velocity.sqrMagnitude > 15f * 15f)
					{
						SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 0.5f, 30, 1, false);
					}
				}
			}

		}
	}
	/// <summary>
	/// 追癢用：連續碰撞與碰撞停止時再進行方法重啟。
	/// </summary>
	/// <param name="col">Col.</param>
	protected virtual void OnCollisionStay(Collision col)
	{
		// Replays the collision entry at most once every 15 frames while the ball stays in contact
		// with an IBallHit object, so long contacts keep dealing hits.
		if (Time.frameCount - lastBallHitFrame > 15 && ExecuteEvents.CanHandleEvent<IBallHit>(col.gameObject))
		{
            lastBallHitFrame = Time.frameCount;
            OnCollisionEnter(col);
		}
    }

    private void OnTriggerEnter(Collider other)
    {
        // Triggers on other balls are ignored.
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer))
        {
            return;
        }
        if (ExecuteEvents.CanHandleEvent<IBallHit>(other.gameObject))
        {
            // A trigger has no contact point, so the midpoint between the two objects is passed as
            // the hit position.
            ExecuteEvents.Execute<IBallHit>(other.gameObject, null, (x, y) => x.OnBallHit(m_Collider, (transform.position + other.transform.position) / 2));
            if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
            {
                lastHitZombieTime = Time.time;
                // Touching an enemy trigger ends the direct shot with no miss event and no combo
                // reset.
                IsDirectShoot = false;
            }

            if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(other.gameObject))
            {
                ApplyDamageToTarget(other.gameObject);
            }
            if (m_Modifier != null)
            {
                m_Modifier.HitTarget(other.gameObject);
            }
        }
    }

    /// <summary>
    /// Used by class inherit PinballGameLogic to invoke OnBallHitobject event.
    /// </summary>
    /// <param name="hitTarget"></param>
    /// <param name="hitPosition"></param>
    public void FireOnBallHitObjectEvent(GameObject hitTarget, Vector3 hitPosition)
	{
		if (delegateOnBallHitObject != null)
		{
			// These events pass the current IsDirectShoot value, unlike the collision path, which
			// passes the enemy direct-hit flag.
			delegateOnBallHitObject(this, hitTarget, hitPosition, IsDirectShoot);
		}
		if (OnBallHitObject != null)
		{
			OnBallHitObject(this, hitTarget, hitPosition, IsDirectShoot);
		}
	}

	public void DelayDisappear(int lifetime)
	{
		StartCoroutine(DelayDisappearCoroutine(lifetime));
	}

	private IEnumerator DelayDisappearCoroutine(int lifetime)
	{
		// The lifetime is in whole seconds. If the ball is disabled first, the coroutine stops and
		// OnDisappear is not called.
		yield return new WaitForSeconds(lifetime);
		OnDisappear();
	}

	private void HandleOnBattleOver(int level, bool result)
	{
		// Every ball still enabled when the battle ends disappears, main balls and clones alike.
		OnDisappear();
	}

	private void PinballGameLogic_OnBallDisappear(PinballGameLogic ball)
	{
		// Runs for every disappearing ball. RemoveClone ignores balls that are not in this ball's
		// list.
		RemoveClone(ball);
	}

	private void HeroFeverManager_OnEnterFever(bool enterFever)
	{
		if (m_Modifier != null)
		{
			if (enterFever)
			{
				m_Modifier.EnterFever(99f);
			}
			else
			{
				m_Modifier.ExitFever();
			}
		}
	}

	#region IHasOwner implementation
	protected Character m_Owner;

	public void SetOwner(Character owner)
	{
		m_Owner = owner;
		if (owner != null)
		{
			// The element is read from the owner and sent to every IElemental component. This
			// class's own SetElement ignores it.
			ExecuteEvents.Execute<IElemental>(gameObject, null, (x, y) => x.SetElement(owner.GetElementType()));
		}
	}

	public Character GetOwner()
	{
		return m_Owner;
	}
	#endregion

	#region ISetClone implementation

	public void SetClone(bool clone)
	{
		isClone = clone;
	}

	#endregion


	#region IElemental implementation

	public ElementType GetElement()
	{
		// GetElement reads the owner's element directly and gives None when there is no owner.
		if (m_Owner == null)
		{
			return ElementType.None;
		}
		return m_Owner.Element;
	}

	public void SetElement(ElementType element)
	{
		// 球本身不需要設定屬性
	}

	#endregion
} 

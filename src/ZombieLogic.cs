/*
 * Drives one zombie in battle. It reacts to stimulation requests by picking an attack target or a
 * destination, plays an alert, digs underground and crawls back out, and moves through faint,
 * fall-down and blown-into-the-air states. It also scales and decorates itself by tier.
 * SetClassInstance must supply the Zombie data before SetActive(true), which stacks battle-wide
 * attribute modifiers on that data and sets max HP from it. Awake records the starting physics
 * values that OnDisable and ConstraintRigidbody put back, Update ends faints on a timer, and a
 * ground collision ends the airborne state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Kingdom;

public class ZombieLogic : AbstractCharacterLogic, IStimulatable, IAttributeContainerReference<Character>, IFaintable, CharacterPhysics, IEvolvable, ICrawl, IRegression
{
	#region Static
	/// <summary>
	/// Shared by every zombie: the number of elite eye objects switched on. SetTier only starts
	/// switching more on while this is below 40, and disabling or dropping to tier 1 decrements it,
	/// clamped at 0.
	/// </summary>
	public static int eliteEyeHaloAmount;

    /// <summary>
    /// Raised on each SetActive(true), after delegateOnCharacterActivated.
    /// </summary>
    public static event System.Action<ZombieLogic> OnZombieActivated;

	#endregion

	#region Fields

	public string zombieName;
	public bool isBoss = false;
	public GameObject dropOnGroundFXPrefab = null;
	public AudioClip[] sfx_grunt;
	[Range(0, 1)] public float sfx_grunt_rate = 0.5f;
	public AudioClip[] sfx_digOutOfGround;

	#endregion

	#region Accessors
	public Zombie ZombieInstance => zombieInstance;

	public override string CharacterName => zombieName;

	/// <summary>
	/// Set while DiveUndergroundCoroutine runs and cleared by DiveUndergroundImmediatelly or
	/// OnCrawledOntoGround; GetStimulated refuses requests while it is set.
	/// </summary>
	public bool isDiving { get; set; }

	/// <summary>
	/// True from CrawlOntoGround until OnCrawledOntoGround; AlertCoroutine waits for it to clear
	/// and GetStimulated refuses requests meanwhile.
	/// </summary>
	public bool isCrawling { get; set; }

	public bool IsUnderground => isUnderground;

	#endregion

	#region Impl
	/// <summary>
	/// Assigned only in SetClassInstance; SetActive(true) dereferences it, so data must be set
	/// first.
	/// </summary>
	protected Zombie zombieInstance;
	protected IPathMovable characterPathMove;
	protected IMovable characterMove;
	protected IAttackable characterAttackable;
	protected ISpellCaster spellCaster;
	protected IHealth characterHealth;
	protected IInvulnerable invulnerable;
	protected IDamagable damagble;
	/// <summary>
	/// Constraints captured in Awake; ConstraintRigidbody restores them after FallDown or
	/// FreeRigidboy change them.
	/// </summary>
	protected RigidbodyConstraints m_RigidboyContraints;
	/// <summary>
	/// The request currently being followed, or StimulationInfo.Empty; GetStimulated weighs each
	/// new request against it.
	/// </summary>
	protected StimulationInfo currentStimulationInfo = StimulationInfo.Empty;
	protected Vector3 initScale;
	protected GenericCharacterBody characterBody;
	protected InfoQueue infoQueue;
	/// <summary>
	/// Mass, gravity and drag values read in Awake, so OnDisable and ConstraintRigidbody can undo
	/// overrides such as the battle mass override or the drag of 2 set while airborne.
	/// </summary>
	protected float initMass;
	protected bool initUseGravity = true;
	protected float initDrag;
	protected float initAngularDrag;
	protected float inAirGravityMultiplier = 2f;

	public System.Action<ZombieLogic> delegateOnDiveUnderground;
	public System.Action<ZombieLogic> delegateOnCrawledOutOfGround;

	/// <summary>
	/// Refreshed in SetActive(true) and SetClassInstance, and set by the player's meet-new-zombie
	/// callback when name and tier match.
	/// </summary>
	protected bool isKnownToPlayer;

	public GameObject[] fx_elite_eyes;
    public GameObject[] tier_2_objects;
	public GameObject[] tier_3_objects;
	protected EffectableObjectColorMod tier_3_colorMod;

	public float strongGravityFieldHeight = 0.5f;
	[Header("Others")]
	public GameObject fx_hole_prefab;

	/// <summary>
	/// True from DiveUndergroundImmediatelly until OnCrawledOntoGround; while set, FixedUpdate
	/// applies no constant force and GetStimulated refuses requests.
	/// </summary>
	[HideInInspector] public bool isUnderground;

	#region Behavior
    protected UnityEngine.Coroutine crawlCoroutine;
	protected GameObject fx_hole;

	#endregion
	
	#region AttackTarget
	private bool isStimulated;
	#endregion

	#region Effect
	protected bool inFaint;
    protected bool isFallDown;
	[HideInInspector] public bool isInTheAir;
    protected float faintDuration;
	/// <summary>
	/// RestFaintDuration counts down from this; OnDisable sets it to -99 so no stale faint seems to
	/// remain.
	/// </summary>
	protected float lastEnterFaintTime;

	/// <summary>
	/// will disable when greater than 0
	/// </summary>
	protected float resetColliderAfterFalldownTimer;

	#endregion
	#region Tier
	[Header("Tier")]
	public bool changeSizeOnHighTier = true;

	#endregion
	protected Color alertColor = new Color(1, 0.91764705882f, 0.1f);

	#region Mono
	/// <summary>
	/// Subscribes to the player's new-zombie list and hides all tier 2 and tier 3 extras, so an
	/// enabled zombie shows its base look until SetTier switches extras on.
	/// </summary>
	protected virtual void OnEnable() {

		Player.OnPlayerMetNewZombieCallbackList.Add(Handle_Player_OnPlayerMetNewZombie);

		isCrawling = false;
		isDiving = false;

		for(int i = 0; i < tier_2_objects.Length; ++i) {
			tier_2_objects[i].SetActive(false);
		}

		for(int i = 0; i < tier_3_objects.Length; ++i) {
			tier_3_objects[i].SetActive(false);
		}
	}

	/// <summary>
	/// Returns the object to its starting state. It stops the alert, dive and crawl coroutines,
	/// clears every state flag and one-shot delegate, restores hit defense, mass and gravity, and
	/// hands back any hole effect and elite eyes.
	/// </summary>
	protected virtual void OnDisable() {

		Player.OnPlayerMetNewZombieCallbackList.Remove(Handle_Player_OnPlayerMetNewZombie);

        StopAllCoroutines();

		isUnderground = false;
		IsFallDown = false;
        InFaint = false;
		isInTheAir = false;
        isActivated = false;
		isStimulated = false;
		ConstraintRigidbody();
		lastEnterFaintTime = -99;
		faintDuration = 0f;
		delegateOnFallOnGround = null;
		delegateOnCrawledOutOfGround = null;
		delegateOnCharacterActivated = null;
		hitDefense = initHitDefense;
		m_Rigidbody.mass = initMass;
		m_Rigidbody.useGravity = initUseGravity;

        // ExecuteEvents reaches every IMovable component on this object and lets it move again.
        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => x.IsMovable = true);
		
		// A dive or crawl cut short keeps its hole in fx_hole, so it goes back to the pool here
		// instead of staying in the scene.
		if (fx_hole != null)
        {
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_hole);
			fx_hole = null;
		}

		// Each eye still shown is hidden and taken off the shared counter, which is kept from
		// going negative.
		for(int i = 0; i < fx_elite_eyes.Length; ++i) {
			if(fx_elite_eyes[i] != null && fx_elite_eyes[i].activeSelf) {
				fx_elite_eyes[i].SetActive(false);
				--eliteEyeHaloAmount;
				eliteEyeHaloAmount = Mathf.Max(eliteEyeHaloAmount, 0);
			}
		}

		// SetActive(true) adds modifiers to the data on every activation; clearing them here keeps
		// them from piling up across activations.
		if(zombieInstance != null)
        {
			zombieInstance.ClearAttributeModifier();
        }
    }

    /// <summary>
    /// Caches components and reads the rigidbody's starting values before anything changes them.
    /// OnDisable and ConstraintRigidbody later restore these values.
    /// </summary>
    protected virtual void Awake() {
        m_Collider = GetComponent<Collider>();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Effectable = GetComponent<EffectableObject>();
		characterMove = GetComponent<IMovable>();
		characterPathMove = GetComponent<IPathMovable>();
		characterAttackable = GetComponent<IAttackable>();
        m_RigidboyContraints = m_Rigidbody.constraints;
		damagble = GetComponent<IDamagable>();

		m_Audio = GetComponent<AudioSource>();

		characterHealth = GetComponent<IHealth>();
		invulnerable = GetComponent<IInvulnerable>();

		initDrag = m_Rigidbody.drag;
		initAngularDrag = m_Rigidbody.angularDrag;
		initScale = transform.lossyScale;

		// centerOfMass is in local space, so this places it 0.75 units above the pivot.
		m_Rigidbody.centerOfMass = Vector3.up * 0.75f;

		characterBody = GetComponent<GenericCharacterBody>();
		spellCaster = GetComponent<ISpellCaster>();
		infoQueue = GetComponent<InfoQueue>();

		// Kept so OnDisable can restore hitDefense after MyHitDegree changes it.
		initHitDefense = hitDefense;
		initMass = m_Rigidbody.mass;
		initUseGravity = m_Rigidbody.useGravity;

	}

	/// <summary>
	/// An inactive zombie skips both timers, so a faint does not end until it is activated again.
	/// </summary>
	protected virtual void Update() {

		if (!IsActivated)
			return;

		// FallDown sets this to 0.5. It counts down each frame, and on the frame after it drops
		// below 0 it is zeroed and the collider comes back if the zombie is still down. A value
		// that lands exactly on 0 takes neither branch, leaving the collider to ExitFaint.
		if (resetColliderAfterFalldownTimer > 0) {
			resetColliderAfterFalldownTimer -= Time.deltaTime;
		} else if (resetColliderAfterFalldownTimer < 0) {
			resetColliderAfterFalldownTimer = 0;
			if (isFallDown) {
				ToggleCollider(true);
			}
		}

		// For example, EnterFaint(2) at time 10 ends on the first frame at or after time 12.
		if (inFaint) {
            if (Time.time - lastEnterFaintTime >= faintDuration) {
				ExitFaint();
			}
		}

	}

	/// <summary>
	/// While inactive, a dead body above y 0 is pushed down by twice gravity in the default force
	/// mode, so its pull depends on mass. While active and above ground, the battle's constant
	/// force is applied as an acceleration only inside the height band from -0.01 to 0.02.
	/// </summary>
	protected virtual void FixedUpdate() {
		if (!isActivated) {
			if (characterHealth.IsDead) {
				if(transform.position.y > 0) {
					m_Rigidbody.AddForce(Physics.gravity * 2f);
				}
			}
			return;
		}

		if (m_Rigidbody != null && !isUnderground  && SingleInstance<BattleController>.Instance.hasConstantZombieForce) {
			if (transform.position.y >= -0.01f) {
				if (transform.position.y <= 0.02f) {
					m_Rigidbody.AddForce(SingleInstance<BattleController>.Instance.constantZombieForce, ForceMode.Acceleration);
				}
			}
		}
	}

	private void OnCollisionEnter(Collision collision) {
		// The layer number becomes a one-bit mask to test against the ground layer mask.
		if (CustomMethods.HasLayer(1 << collision.collider.gameObject.layer, GlobalSettings.groundLayer)) {
			if (isInTheAir) {
				isInTheAir = false;
				// The fall lasts at least 3 seconds, or one second past the faint still left. With
				// 5 seconds left it is 6 and with 0.5 left it is 3, so FallDown's remaining-faint
				// check never rejects it.
				FallDown(Mathf.Max(3, RestFaintDuration + 1), false, true, FallDownAnimWay.random);
				if ( !characterHealth.IsDead)
				{
					// A living zombie is snapped to ground height and stood upright, then frozen
					// so the landing bounce does not move it.
					Vector3 newPos = transform.position;
					newPos.y = 0;
					transform.position = newPos;
					Vector3 rot = transform.rotation.eulerAngles;
					rot.x = rot.z = 0;
					transform.rotation = Quaternion.Euler(rot);
					FreezeRigidbody();
				}

				if (dropOnGroundFXPrefab != null)
				{
					SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dropOnGroundFXPrefab, transform.position, dropOnGroundFXPrefab.transform.rotation);
				}

				// Listeners added through BlowIntoAir fire once, on the next landing.
				if(OnFallOnGround != null)
				{
					// The field is cleared before the copy is invoked, so a listener that calls
					// BlowIntoAir again stays registered for the next landing.
					var onFall = OnFallOnGround;
					OnFallOnGround = null;
					onFall(gameObject, this);
				}
			} else if(characterHealth.IsDead) {
				// A dead body that touches ground without being airborne stops colliding and is
				// frozen where it lies.
				m_Collider.enabled = false;
				FreezeRigidbody();
			}
		}
	}

	#endregion

	/// <summary>
	/// Passing false only clears the flag. Passing true also adds a fresh set of modifiers each
	/// time, which OnDisable clears.
	/// </summary>
	public override void SetActive(bool active) {
		isActivated = active;
		if (active) {
			m_Effectable.SetActive(true);
			if (delegateOnCharacterActivated != null)
				delegateOnCharacterActivated(this);

			OnZombieActivated?.Invoke(this);

			isKnownToPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(zombieInstance.Name, Tier);

			if (!isKnownToPlayer)
				Singleton<GlobalGameController>.Instance.CurrentPlayer.MeetNewZombie(zombieName, Tier, isBoss);
			currentStimulationInfo = StimulationInfo.Empty;

			zombieInstance.GetAttribute(Attribute.Id.MAX_HP).AddModifier(SingleInstance<BattleController>.Instance.GlobalZombieHpMod);
			zombieInstance.GetAttribute(Attribute.Id.ATK).AddModifier(SingleInstance<BattleController>.Instance.GlobalZombieAttackMod);
			zombieInstance.GetAttribute(Attribute.Id.ELE_ATK).AddModifier(SingleInstance<BattleController>.Instance.GlobalZombieElemAttackMod);
			zombieInstance.GetAttribute(Attribute.Id.SPEED).AddModifier(SingleInstance<BattleController>.Instance.GlobalZombieMovespeedMod);


			// The factor is 1 minus the player's card total; a total of 0.2 gives 0.8.
			zombieInstance.GetAttribute(Attribute.Id.MAX_HP).AddModifier(new AttributeModifier(
				1 - Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(zombieInstance.Name, ZombieData.ZombieCardType.ZombieHealthReduction), 
				AttributeModifierAlgorithmType.LinearMultiplication));

			// Read after both max HP modifiers so health includes them; the cast drops the
			// fraction, so 79.6 becomes 79.
			characterHealth.MaxHP = (int)zombieInstance.GetAttribute(Attribute.Id.MAX_HP).CurrentValue;
			// Defense gets the battle's reduction as a negative addition.
			zombieInstance.GetAttribute(Attribute.Id.DEF).AddModifier(new AttributeModifier(-SingleInstance<BattleController>.Instance.zombieDefenseReduction, AttributeModifierAlgorithmType.Addition));

			// Only a positive override replaces mass; OnDisable restores initMass.
			if(SingleInstance<BattleController>.Instance.overrideZombieRigidbodyMass > 0f) {
				m_Rigidbody.mass = SingleInstance<BattleController>.Instance.overrideZombieRigidbodyMass;
            }

        }
    }

	public override void EnterPhase(int phase) {

	}

	/// <summary>
	/// Targets the battle's ship object without the "!" popup.
	/// </summary>
	public void AlertAndAttackShip()
    {
		Alert(SingleInstance<BattleController>.Instance.ShipStim, false);
    }

	/// <summary>
	/// The attack target is replaced on every call, but only the first call since the last alert
	/// finished starts the alert coroutine; later calls just retarget.
	/// </summary>
	public virtual void Alert(GameObject target, bool spawnAttentionFX = true) {

		if (characterAttackable != null) {
			characterAttackable.StopAttack();
			characterAttackable.SetAttackTarget(target);
		}

		if (isStimulated)
			return;

		isStimulated = true;
        StartCoroutine(AlertCoroutine(target, spawnAttentionFX));
    }

    /// <summary>
    /// Waits until active and not crawling, shows the popup and alert animation, then turns toward
    /// the target at rotation step 3. Once facing, it holds for 1.75 seconds, which only count down
    /// after facing succeeds. Deactivation, a cleared flag, a faint, paused behavior or a missing
    /// or inactive target ends it early, and isStimulated is always cleared afterwards.
    /// </summary>
    private IEnumerator AlertCoroutine(GameObject target, bool spawnAttentionFX = true) {
		float timer = 1.75f;
		bool faceTarget = false;

		yield return new WaitUntil(() => isActivated && !isCrawling);

		if (spawnAttentionFX && characterBody != null && characterBody.headTop != null) {
			// The popup sits 0.2 units (times vertical scale) above the head top, with x and z
			// taken from the root so it stays centred over the pivot.
			Vector3 pos = Vector3.up * 0.2f * transform.localScale.y + characterBody.headTop.position;
			pos.x = transform.position.x;
			pos.z = transform.position.z;
			SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(pos, "!", alertColor,
				55f, UIDynamicText.PopupStyle.keep);
		}

		ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAlert());

		yield return new WaitUntil(() => {

			if (!isActivated || !isStimulated || inFaint || SingleInstance<BattleController>.Instance.PauseZombieBehavior)
				return true;

			if (target == null || !target.activeSelf)
				return true;
			if(!faceTarget) {
				if (characterMove.RotateTo(target.transform.position, 3)) {
					faceTarget = true;
				}
				return false;
            } else if (timer < 0)
				return true;
			timer -= Time.deltaTime;
			return false;
		});
		isStimulated = false;
	}

	/// <summary>
	/// Replaces any earlier dive callback and resets the info queue before the dive starts.
	/// </summary>
	public virtual void DiveUnderground(System.Action<ZombieLogic> onDiveUnderground = null) {
		delegateOnDiveUnderground = onDiveUnderground;
		if(infoQueue != null) {
			infoQueue.Reset();
		}
		StartCoroutine(DiveUndergroundCoroutine());
	}

	/// <summary>
	/// Kinematic so physics does not move the body while digging. The hole is spawned at ground
	/// height under it with a random yaw. After diveTime seconds the body is moved underground, the
	/// hole shrinks and its reference is dropped, and the callback runs.
	/// </summary>
	protected virtual IEnumerator DiveUndergroundCoroutine() {
		isDiving = true;
		m_Rigidbody.isKinematic = true;

		ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDigIn());
		if (fx_hole_prefab != null) {
			Vector3 pos = transform.position;
			pos.y = 0;
			fx_hole = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hole_prefab, pos, fx_hole_prefab.transform.rotation);
			fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
			fx_hole.GetComponent<TombHoleLogic>().Expand();
			fx_hole.transform.rotation = Quaternion.Euler(0f, Random.Range(0, 360.0f), 0f);
		}

		yield return new WaitForSeconds(diveTime);

		DiveUndergroundImmediatelly();

		if (fx_hole != null) {
			fx_hole.GetComponent<TombHoleLogic>().Shrink();
			fx_hole = null;
		}

		if (delegateOnDiveUnderground != null)
			delegateOnDiveUnderground(this);
	}

	/// <summary>
	/// Also reached directly to skip the animation. It places the body at y -15, out of play, and
	/// leaves it kinematic until CrawlOntoGround.
	/// </summary>
	public virtual void DiveUndergroundImmediatelly() {
		isDiving = false;
		isUnderground = true;
		Vector3 pos = transform.position;
		{
			m_Rigidbody.isKinematic = true;

			pos.y = -15;
			transform.position = pos;
		}
	}

	/// <summary>
	/// Seconds spent in the crawl-out and dive phases.
	/// </summary>
	public float crawlTime = 3f;
	public float diveTime = 3f;

	/// <summary>
	/// should called after DiveUnderground has complete.
	/// </summary>
	public virtual void CrawlOntoGround(System.Action<ZombieLogic> onOutOfGround) {
		// Spawns a hole at ground height under the current x and z, plays the dig sound and
		// animation, and turns physics back on. Any earlier crawl coroutine is stopped, so
		// repeated calls run only one timer.
		isCrawling = true;
		Vector3 pos = transform.position;
		pos.y = 0;
		if (fx_hole_prefab != null) {
			fx_hole = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hole_prefab, pos, fx_hole_prefab.transform.rotation);
			fx_hole.GetComponent<TombHoleLogic>().SetSize(transform);
			fx_hole.GetComponent<TombHoleLogic>().Expand();
			fx_hole.transform.rotation = Quaternion.Euler(0f, Random.Range(0, 360.0f), 0f);
		}
		AudioManager.PlayAudio(m_Audio, sfx_digOutOfGround, false);
		m_Rigidbody.isKinematic = false;

		ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDigOut());

		delegateOnCrawledOutOfGround = onOutOfGround;

		if(crawlCoroutine != null) {
			StopCoroutine(crawlCoroutine);
		}
		crawlCoroutine = StartCoroutine(CrawlCoroutine());
    }

    /// <summary>
    /// Waits one frame, then lifts the body from underground to y 0. After crawlTime seconds it
    /// finishes the crawl and records that time.
    /// </summary>
    protected IEnumerator CrawlCoroutine() {
        yield return null;
        Vector3 pos = transform.position;
        pos.y = 0;
        transform.position = pos;
        yield return new WaitForSeconds(crawlTime);
        OnCrawledOntoGround();
        lastCrawlTime = Time.time;
    }

    public float lastCrawlTime { get; set; }

    /// <summary>
    /// Clears all three underground flags and shrinks the hole. The callback runs at most once
    /// because it is nulled after the call.
    /// </summary>
    public void OnCrawledOntoGround()
    {
        isUnderground = false;
        isCrawling = false;
        isDiving = false;
        if (fx_hole != null)
        {
            fx_hole.GetComponent<TombHoleLogic>().Shrink();
            fx_hole = null;
        }

        if (delegateOnCrawledOutOfGround != null)
        {
            delegateOnCrawledOutOfGround(this);
            delegateOnCrawledOutOfGround = null;
        }
    }

    /// <summary>
    /// Unsubscribes first, so each subscription handles one death. A stimulation is dropped only if
    /// the dead object was its sender or the current attack target. If the sender's Unity object is
    /// already destroyed, the exception is swallowed and the stimulation stays.
    /// </summary>
    protected virtual void HandleOnDamagableObjectDie(DamagableLogic target) {
		target.delegateOnDeath -= HandleOnDamagableObjectDie;
		if (characterAttackable == null)
			return;
		if (currentStimulationInfo.sender != null) {
			try {
				if (target.gameObject == currentStimulationInfo.sender.GetGameObject() || target.gameObject == characterAttackable.AttackTarget) {
					currentStimulationInfo = StimulationInfo.Empty;
					characterAttackable.StopAttack();
					characterAttackable.SetAttackTarget(null);
				}
			} catch (MissingReferenceException) {
			}
		}
	}

	/// <summary>
	/// Marks the zombie known when the player meets one with the same name and tier.
	/// </summary>
	private void Handle_Player_OnPlayerMetNewZombie(Player player, string zombie, int tier) {

		if (zombie == zombieName && Tier == tier)
			isKnownToPlayer = true;
	}

	#region IStimulatable Impl

	public StimulationInfo CurrentStimulationInfo => currentStimulationInfo;

	/// <summary>
	/// External switch; while false, GetStimulated refuses every request.
	/// </summary>
	private bool _canStimulated = true;
	public bool canStimulated {
		get => _canStimulated;
		set => _canStimulated = value;
	}

	public bool IsStimulated => isStimulated;

	/// <summary>
	/// Refuses the request when the zombie is inactive, busy underground, switched off or unable to
	/// attack, when it is more than 27 units behind the stage on z, or when the element is neither
	/// its own nor None. A live current sender can only be displaced by a request whose priority
	/// number is not larger. For example, with current 1, a new 2 is refused and a new 0 wins;
	/// equal priorities go to the nearer sender. Past these checks it returns true, even if
	/// SetAttackTarget then refuses the target.
	/// </summary>
	public bool GetStimulated(StimulationInfo info) {
		if (!isActivated || isUnderground || isCrawling || isDiving || !canStimulated || characterAttackable == null)
			return false;

		if (SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - transform.position.z > 27)
			return false;

		if (!(info.elemenType.Equals(zombieInstance.Element) || info.elemenType.Equals(ElementType.None)))
			return false;

		if (currentStimulationInfo.sender != null && currentStimulationInfo.sender.GetGameObject() != null) {

			if (info.sender == null)
				return false;

			if (info.sender.Equals(currentStimulationInfo.sender) && characterAttackable.AttackTarget == info.sender.GetGameObject())
				return false;

			if (currentStimulationInfo.priority < info.priority)
				return false;

			if (currentStimulationInfo.priority == info.priority && currentStimulationInfo.sender != null) {
				// Squared distances keep the same order without a square root; an equal distance
				// lets the new request through.
				float dist1 = (transform.position - currentStimulationInfo.sender.GetGameObject().transform.position).sqrMagnitude;
				float dist2 = (transform.position - info.sender.GetGameObject().transform.position).sqrMagnitude;
				if (dist2 > dist1)
					return false;
			}


		} else if (currentStimulationInfo.type != StimulationType.None) {
			// A request whose sender is gone but whose type is not None is only logged, and the
			// new request then replaces it.
			Debug.LogError("stimulator is null");
		}

		if (info.type.Equals(StimulationType.Attack)) {
			if (characterAttackable.SetAttackTarget(info.sender.GetGameObject())) {
				currentStimulationInfo = info;
				GameObject stimulatorTarget = info.sender.GetGameObject();
				// The sender must carry a DamagableLogic; its death clears this stimulation
				// through HandleOnDamagableObjectDie.
				stimulatorTarget.GetComponent<DamagableLogic>().delegateOnDeath += HandleOnDamagableObjectDie;
				Alert(stimulatorTarget, currentStimulationInfo.showFx);
			}
		} else if (info.type.Equals(StimulationType.MoveTo)) {
			currentStimulationInfo = info;
			info.sender.GetGameObject().GetComponent<DamagableLogic>().delegateOnDeath += HandleOnDamagableObjectDie;
			// The zombie walks to the sender's transform, and clearing the path makes that
			// destination take over.
			characterMove.SetDestination(info.sender.GetGameObject().transform);
			if (characterPathMove != null)
				characterPathMove.SetPath(null);
		}

		return true;
	}

	/// <summary>
	/// Only the sender that set the current stimulation can end it.
	/// </summary>
	public void StopStimulated(StimulationInfo info) {
		if (info.sender.Equals(currentStimulationInfo.sender)) {
			currentStimulationInfo = StimulationInfo.Empty;
			characterAttackable.SetAttackTarget(null);
		}
	}

	#endregion

	#region Game Logic Impl

	/// <summary>
	///The important data base of this zombie
	/// </summary>
	public virtual void SetClassInstance(Character data) {
		// The cast throws if the data is not a Zombie. The data gets a back-reference to this
		// object, and every IElemental on it takes the base element.
		zombieInstance = (Zombie)data;

		zombieInstance.MyGameObject = gameObject;
		ExecuteEvents.Execute<IElemental>(gameObject, null, (x, y) => x.SetElement(zombieInstance.BaseElement));

		isKnownToPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(zombieInstance.Name, Tier);
	}

	/// <summary>
	/// Don't forget to cast it to the right type!
	/// </summary>
	public virtual Character GetClassInstance() {
		// Returned as Character; callers cast to Zombie.
		return zombieInstance;
	}

	#endregion

	#region Status Impl

	#region Fields
	/// <summary>
	/// Hit defense read in Awake, restored on disable.
	/// </summary>
	private HitDegree initHitDefense;
	#endregion
	#region Accessors

	/// <summary>
	/// When false, FallDown and BlowIntoAir turn into a two-second hit recovery.
	/// </summary>
	public bool canAffectPhysicalEffect = true;

	public bool CanAffectPhysicalEffect => canAffectPhysicalEffect;

	public bool InFaint { get => inFaint; set => inFaint = value; }
	public bool IsFallDown { get => isFallDown; set => isFallDown = value; }
	public float FaintDuration { get => faintDuration; set => faintDuration = value; }
	/// <summary>
	/// Faint time still left, and negative once it has run out. For example, a 3 second faint
	/// started at time 10 has 1.5 left at time 11.5.
	/// </summary>
	public float RestFaintDuration => faintDuration - (Time.time - lastEnterFaintTime);
	/// <summary>
	/// Restarts the countdown with the same duration.
	/// </summary>
	public void RefreshTimer() {
		lastEnterFaintTime = Time.time;
	}

	/// <summary>
	/// EnterHitRecovery reacts only to hits whose degree is at least this value in enum order.
	/// </summary>
	public HitDegree hitDefense = HitDegree.mid;
	/// <summary>
	/// Scales the faint from a hit while the zombie is not already fainting; at 0 or less no faint
	/// starts but the hit animation still plays.
	/// </summary>
	public float hitRecoverTimeMultiplier = 1;
	public float HitRecoveryTimeMultiplier {
		set => hitRecoverTimeMultiplier = value;
	}

	#endregion

	/// <summary>
	/// A new faint starts its timer and makes flipper hits count again. During a faint, only a
	/// longer duration restarts the timer: with 1 second left, 2 restarts it at 2 and returns true,
	/// while 0.5 returns false and changes nothing.
	/// </summary>
	public virtual bool EnterFaint(float duration) {
		if (!InFaint) {
			InFaint = true;
			faintDuration = duration;
			lastEnterFaintTime = Time.time;
			ExecuteEvents.Execute<IFlipperHittable>(gameObject, null, (x, y) => x.ToggleIgnoreFlipperHit(false));
			return true;
		} else {
			if (duration > RestFaintDuration) {
				faintDuration = duration;
				lastEnterFaintTime = Time.time;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Restores constraints and collider, plays stand-up or unfaint, then snaps to ground height
	/// and upright. It does nothing if no faint is running.
	/// </summary>
	public virtual void ExitFaint() {
		if (InFaint) {
			InFaint = false;
			faintDuration = 0;
			ConstraintRigidbody();
			ToggleCollider(true);
			if (isFallDown) {
				GetUp();
			} else {
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimUnfaint());
			}

			Vector3 newPos = transform.position;
			newPos.y = 0;
			transform.position = newPos;

			Vector3 rot = transform.rotation.eulerAngles;
			rot.x = rot.z = 0;
			transform.rotation = Quaternion.Euler(rot);
		}
	}

    /// <summary>
    /// The battle's extra time is added first, so a 10 second fall with 2 extra becomes 12. The
    /// fall is refused if the zombie is invulnerable, undamageable or dead, or if an existing faint
    /// lasts longer. A zombie already down only gets the checks; its faint is not extended here.
    /// </summary>
    public void FallDown(float duration = 10f, bool disableCollider = true, bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random) {
		if (SingleInstance<BattleController>.Instance.additionalFalldownTime > 0)
		{
			duration += SingleInstance<BattleController>.Instance.additionalFalldownTime;
		}

		if (invulnerable.Invulnerable || !damagble.IsDamagable)
			return;

		if (!canAffectPhysicalEffect) {
			EnterHitRecovery(2, HitDegree.heavy);
			return;
		}

		if (inFaint)
			if (RestFaintDuration > duration)
				return;

		if (characterHealth.IsDead)
			return;

		if (!isFallDown) {
			IsFallDown = true;

			if(playAnim)
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimFallDown(falldownAnimWay));

			// Adds a Y rotation lock on top of the current constraints; ExitFaint's
			// ConstraintRigidbody removes it.
			m_Rigidbody.constraints |= RigidbodyConstraints.FreezeRotationY;


			EnterFaint(duration);

			if (disableCollider) {
				// Turns the collider off for half a second; Update turns it back on if the zombie
				// is still down then.
				resetColliderAfterFalldownTimer = 0.5f;
				ToggleCollider(false);
			}

			// Every IEquipmentOwner drops its equipment; GetUp equips it again.
			ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => x.UnequipAll());
		}
	}

	/// <summary>
	/// A dead zombie stays down. The stand-up animation plays only while active, but the flag and
	/// equipment are restored either way.
	/// </summary>
	public void GetUp() {
		if (characterHealth.IsDead)
			return;

		if (isActivated)
			ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimStandUp());
		IsFallDown = false;
		ExecuteEvents.Execute<IEquipmentOwner>(gameObject, null, (x, y) => x.EquipAll());
	}

	private void ResetPhysics() {
		ToggleCollider(true);
		ConstraintRigidbody();
		CurrentRigidbody.isKinematic = false;
	}

	/// <summary>
	/// Without physical effects it takes a two-second mid hit recovery and returns false. Otherwise
	/// it unlocks the rigidbody, faints for the duration, adds the landing listener and plays the
	/// explosion animation; the object must have a ZombieAnimLogic.
	/// </summary>
	public bool BlowIntoAir(float duration, bool enableCollider, System.Action<GameObject, CharacterPhysics> delegateOnFallOnGround) {
		if (!canAffectPhysicalEffect) {
			EnterHitRecovery(2, HitDegree.mid, HitAnimWay.normal, false);
			return false;
		}
		FreeRigidboy();
		isInTheAir = true;
		EnterFaint(duration);
		ToggleCollider(enableCollider);
		OnFallOnGround += delegateOnFallOnGround;
		(gameObject.GetComponent<ZombieAnimLogic>()).OnAnimExplosion();

		if (IsOnGround) {
			// Lifts the body 0.1 units, out of the 0 to 0.02 band that IsOnGround and FixedUpdate
			// use.
			transform.Translate(Vector3.up * 0.1f);
		}
		return true;
	}

	/// <summary>
	/// Acts only on hits of at least hitDefense that land while not invulnerable. During a faint, a
	/// fallen zombie only plays the hit animation. A standing one that has less than faintTime left
	/// gets its remaining time raised by faintTime. For example, 1 second left and faintTime 2
	/// gives 3. Outside a faint it starts one, scaled by the multiplier.
	/// </summary>
	public virtual void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false) {
		if (hitDegree >= hitDefense && !invulnerable.Invulnerable) {

			if (inFaint) {
				if (isFallDown)
					ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit(hitAnimWay, pauseAnim, false));
				else if (RestFaintDuration < faintTime) {
					lastEnterFaintTime += faintTime;
					ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit(hitAnimWay, pauseAnim, false));
				}
			} else {
				if (hitRecoverTimeMultiplier > 0) {
					EnterFaint(faintTime * hitRecoverTimeMultiplier);
				}
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit(hitAnimWay, pauseAnim, false));
			}
		}
	}
	#endregion

	#region Physics Impl
	/// <summary>
	/// Reads and writes hitDefense.
	/// </summary>
	public HitDegree MyHitDegree { get => hitDefense; set => hitDefense = value; }

	public Rigidbody CurrentRigidbody => m_Rigidbody;

	/// <summary>
	/// On the ground means a height from 0 to 0.02 inclusive.
	/// </summary>
	public bool IsOnGround {
		get {
			return transform.position.y >= 0 &&
				transform.position.y <= 0.02f;
		}
	}

	/// <summary>
	/// Setting this replaces every listener BlowIntoAir added; OnDisable clears it with null.
	/// </summary>
	public System.Action<GameObject, CharacterPhysics> delegateOnFallOnGround {
		get {
			return OnFallOnGround;
		}
		set {
			OnFallOnGround = value;
		}
	}

	/// <summary>
	/// Drops every constraint and raises drag to 2 for the airborne phase; angular drag is left as
	/// is.
	/// </summary>
	public virtual void FreeRigidboy() {
		m_Rigidbody.constraints = RigidbodyConstraints.None;
		m_Rigidbody.drag = 2;
	}

	/// <summary>
	/// Restores the Awake constraints and drags. When the battle allows it, the x and z position
	/// locks are cleared from that mask.
	/// </summary>
	public virtual void ConstraintRigidbody() {
		m_Rigidbody.constraints = m_RigidboyContraints;
		m_Rigidbody.drag = initDrag;
		m_Rigidbody.angularDrag = initAngularDrag;
		if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints) {
			m_Rigidbody.constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
		}
	}

	/// <summary>
	/// Stops all motion and locks every axis, with drag back at its starting values.
	/// </summary>
	public virtual void FreezeRigidbody() {
		m_Rigidbody.velocity = Vector3.zero;
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		m_Rigidbody.drag = initDrag;
		m_Rigidbody.angularDrag = initAngularDrag;
	}

	/// <summary>
	/// A missing collider is logged instead of stopping the caller.
	/// </summary>
	public virtual void ToggleCollider(bool enable) {
		try {
			m_Collider.enabled = enable;
		} catch (System.NullReferenceException e) {
			Debug.LogException(e);
		}
	}

	private System.Action<GameObject, CharacterPhysics> OnFallOnGround;

	#endregion

	/// <summary>
	/// Never below 1. Tier 1 gives 0.85, raised to 1; tier 2 gives about 1.20; tier 3 gives about
	/// 1.47.
	/// </summary>
	public static float GetTierScaleMultiplier(int _tier)
    {
		return Mathf.Max(1, Mathf.Sqrt(_tier) * 0.85f);
	}

	/// <summary>
	/// Multiplies the world scale read in Awake by the tier and battle multipliers and applies it
	/// as local scale, capped per axis at zombieMaxScale (99 without a battle). For example, scale
	/// 1 at tier 3 with a cap of 1.3 gives 1.3.
	/// </summary>
	public void InitScale()
    {
		float maxScale = SingleInstance<BattleController>.Instance == null ? 99f : SingleInstance<BattleController>.Instance.zombieMaxScale;
		float tierScaleMultiplier = Mathf.Max(GetTierScaleMultiplier(Tier), 1f);
		if(!changeSizeOnHighTier) {
			tierScaleMultiplier = 1;
		}
		float multiplerFromBoss = SingleInstance<BattleController>.Instance == null ? 1f : SingleInstance<BattleController>.Instance.zombieScaleMultiplier;
		transform.localScale = Vector3.Min(initScale * tierScaleMultiplier * multiplerFromBoss, maxScale * Vector3.one);
	}
	/// <summary>
	/// Gives the same result as InitScale without applying it.
	/// </summary>
	public Vector3 getInitScale()
	{
		float maxScale = SingleInstance<BattleController>.Instance == null ? 99f : SingleInstance<BattleController>.Instance.zombieMaxScale;
		float tierScaleMultiplier = Mathf.Max(GetTierScaleMultiplier(Tier), 1f);
		if (!changeSizeOnHighTier)
		{
			tierScaleMultiplier = 1;
		}
		float multiplerFromBoss = SingleInstance<BattleController>.Instance == null ? 1f : SingleInstance<BattleController>.Instance.zombieScaleMultiplier;
		return Vector3.Min(initScale * tierScaleMultiplier * multiplerFromBoss, maxScale * Vector3.one);
	}

	/// <summary>
	/// Clamps to 1 through MaxTier, stores the tier in the data and rescales. The counter is
	/// checked once before the loop, so one zombie can push it past 40. Tier 2 shows only its own
	/// extras, and tier 3 shows its extras plus a rim color mod. Tier 1 only hides eyes; extras
	/// shown earlier are not hidden here.
	/// </summary>
	public virtual void SetTier(int _tier) {

		int t = Mathf.Clamp(_tier, 1, MaxTier);

		if (zombieInstance != null)
			zombieInstance.SetTier(t);

		InitScale();

		if(t > 1) {

			if(eliteEyeHaloAmount < 40) {
				for(int i = 0; i < fx_elite_eyes.Length; ++i) {
					if(fx_elite_eyes[i] != null && !fx_elite_eyes[i].activeSelf) {
						fx_elite_eyes[i].SetActive(true);
						++eliteEyeHaloAmount;
					}
				}
			}

			if(t == 2) {
				for (int i = 0; i < tier_2_objects.Length; ++i) {
					tier_2_objects[i].SetActive(true);
				}
			} else if(t == 3) {
				for (int i = 0; i < tier_3_objects.Length; ++i) {
					tier_3_objects[i].SetActive(true);
				}

				var eType = GetComponent<IElemental>().GetElement();

				Color color = new Color(0.84313725490f, 0.0f, 0.92156862745f);

				tier_3_colorMod.rim = new RimProperty(true, color, 2);
				ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => x.PushColorChange(tier_3_colorMod));
			}
        } else {
			for (int i = 0; i < fx_elite_eyes.Length; ++i) {
				if (fx_elite_eyes[i] != null && fx_elite_eyes[i].activeSelf) {
					fx_elite_eyes[i].SetActive(false);
					--eliteEyeHaloAmount;
					eliteEyeHaloAmount = Mathf.Max(eliteEyeHaloAmount, 0);
				}
			}
		}
	}

	/// <summary>
	/// Without data the tier reads as 1 and the max tier as 3, and setting the max tier does
	/// nothing.
	/// </summary>
	public int Tier => zombieInstance == null ? 1 : zombieInstance.Tier;
	public int MaxTier {
		get => zombieInstance == null ? 3 : zombieInstance.MaxTier;
		set {
			if (zombieInstance != null)
				zombieInstance.MaxTier = value;
		}
	}

	/// <summary>
	/// Subtracts the count and clamps. From tier 3, regressing by 1 gives 2 and by 5 gives 1. A
	/// count of 0 or less leaves the tier unchanged and returns false. HP is then recalculated: if
	/// max HP drops from 200 to 120, a current HP of 150 becomes 120.
	/// </summary>
	public bool Regress(int tier) {
		if (CanRegress()) {

			var newTier = zombieInstance.Tier - tier;

			newTier = Mathf.Clamp(newTier, 1, MaxTier);

			if (newTier < zombieInstance.Tier) {
				// Removes the tier 3 rim and hides the tier extras before SetTier, since SetTier never
				// removes them.
				ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => x.RemoveColorChange(tier_3_colorMod.name));
				for (int i = 0; i < tier_2_objects.Length; ++i) {
					tier_2_objects[i].SetActive(false);
				}
				for (int i = 0; i < tier_3_objects.Length; ++i) {
					tier_3_objects[i].SetActive(false);
				}
				SetTier(newTier);
				characterHealth.MaxHP = (int)zombieInstance.GetAttribute(Attribute.Id.MAX_HP).CurrentValue;
				characterHealth.CurrentHP = Mathf.Min(characterHealth.CurrentHP, characterHealth.MaxHP);
				DamagableZombieLogic logic = GetComponent<DamagableZombieLogic>();

				if (logic != null) {
					logic.SetHpBarTier(newTier);
				}

				return true;
			}

		}

		return false;
	}

	/// <summary>
	/// Needs data on a non-boss zombie above tier 1.
	/// </summary>
	public bool CanRegress() {
		return zombieInstance != null && !zombieInstance.IsBoss && zombieInstance.Tier > 1;
	}

	#endregion
}

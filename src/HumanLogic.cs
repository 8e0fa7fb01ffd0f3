/*
 * Drives a caged human through its whole life. While caged, and once its level reaches phase 1, it
 * shows help dialogs at intervals; OnCageOpen runs a scripted climb onto the cage, and
 * OnCageBroken frees it in place with 1 HP. Dying off the cage spawns a zombie one tier higher,
 * which flickers in over the human's body and replaces it. Faint, fall-down and airborne states
 * share inFaint, isFallDown and isInTheAir: Update ends faints when their time runs out, and
 * touching the ground layer ends the airborne state.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HumanLogic : AbstractCharacterLogic, IAttributeContainerReference<Character>, IFaintable, CharacterPhysics, IDeath, IEvolvable, IBallHit
{
	[HideInInspector]
	public bool isOnShip;

	public bool isInCage = true;

	public bool doCallForHelp = true;

	public bool isOnCage;

	public bool isShutup;

	public string zombieName;

	public GameObject dropOnGroundFXPrefab;

	public SkinnedMeshRenderer humanSkin;

	[Range(0f, 1f)]
	public float sfx_grunt_rate = 0.5f;

	public AudioClip[] sfx_grunt;

	/// <summary>
	/// Invoked with the human and its new zombie after the swap, just before the human is
	/// destroyed.
	/// </summary>
	public Action<GameObject, GameObject> onHumanTransferToZombie;

	public GameObject transferredZombie;

	protected Zombie zombieInstance;

	protected IMovable characterMove;

	protected BasicCharacterRangeAttack characterAttackable;

	protected IHealth characterHealth;

	protected IInvulnerable invulnerable;

	/// <summary>
	/// Constraints read in Awake; ConstraintRigidbody restores them after faints and airborne
	/// spells.
	/// </summary>
	protected RigidbodyConstraints m_RigidboyContraints;

	protected Vector3 initScale;

	protected GenericCharacterBody characterBody;

	protected float initDrag;

	protected float initAngularDrag;

	protected bool isCalling;

	[Header("Ball Hit")]
	public bool enableBallHitBuff;

	public int ballHitHealAmount = 2;

	public BattleEffect.BasicParam accelerateParam;

	protected IEffectable effectable;

	public bool canAffectPhysicalEffect = true;

	public HitDegree hitDefense = HitDegree.mid;

	public float hitRecoverTimeMultiplier = 1f;

	protected bool inFaint;

	protected bool isFallDown;

	[HideInInspector]
	public bool isInTheAir;

	protected float faintDuration;

	protected float lastEnterFaintTime;

	/// <summary>
	/// Seconds until Update re-enables the collider after a fall-down; it is re-enabled on the
	/// first frame after the timer drops below zero, and only if the body is still fallen.
	/// </summary>
	protected float resetColliderAfterFalldownTimer;

	/// <summary>
	/// Callbacks added by BlowIntoAir and invoked once the airborne body touches the ground layer.
	/// </summary>
	private Action<GameObject, CharacterPhysics> OnFallOnGround;

	/// <summary>
	/// Raised each time a human finishes climbing onto its cage.
	/// </summary>
	public static event Action OnHumanClimbedUp;

	public bool isOneMoreHit { get; set; }

	public Zombie ZombieInstance
	{
		get
		{
			return this.zombieInstance;
		}
	}

	public override string CharacterName
	{
		get
		{
			return this.zombieName;
		}
	}

	/// <summary>
	/// Switches off the cage's damage and stimulator components so the cage cannot be damaged or
	/// react while the human climbs over it.
	/// </summary>
	public void OnCageOpen(GameObject cage)
	{
		this.isInCage = false;
		cage.GetComponent<DamagableLogic>().isDamagable = false;
		cage.GetComponent<DamagableLogic>().enabled = false;
		cage.GetComponent<StimulatorLogic>().enabled = false;
		base.StartCoroutine(this.ClimbCage(cage));
	}

	/// <summary>
	/// Timing is counted in frames, so it follows frame rate. Thirty frames of 0.05 move the human
	/// 1.5 units forward, and 20 frames of 9 degrees turn it 180 degrees. A 40-frame jump follows,
	/// then another 180-degree turn.
	/// </summary>
	private IEnumerator ClimbCage(GameObject cage)
	{
		int i = 0;
		while (i < 30)
		{
			base.transform.position += Vector3.forward * 0.05f;
			yield return null;
			i++;
		}
		int j = 0;
		while (j < 20)
		{
			base.transform.Rotate(0f, 9f, 0f);
			yield return null;
			j++;
		}
		Vector3 start = base.transform.position;
		// Lands 2 units above the cage's pivot.
		Vector3 end = cage.transform.position + Vector3.up * 2f;
		ExecuteEvents.Execute<PedestriansAnimLogic>(base.gameObject, null, delegate(PedestriansAnimLogic x, BaseEventData y)
		{
			x.OnAnimJump();
		});
		int k = 0;
		while (k < 40)
		{
			// Halfway through the 40 frames the jump animation switches to the falling one.
			if (k == 20)
			{
				ExecuteEvents.Execute<PedestriansAnimLogic>(base.gameObject, null, delegate(PedestriansAnimLogic x, BaseEventData y)
				{
					x.OnAnimJumpFall();
				});
			}
			// Quadratic curve whose control point is 5 units above the midpoint; t runs from 1/40
			// to 40/40, so the last frame lands exactly on end.
			base.transform.position = BezierCurve.GetPoint(start, (start + end) / 2f + Vector3.up * 5f, end, (k + 1f) / 40f);
			yield return null;
			k++;
		}
		int l = 0;
		while (l < 20)
		{
			base.transform.Rotate(0f, 9f, 0f);
			yield return null;
			l++;
		}
		// The human only becomes damageable and active here, so it cannot be hit mid-climb.
		base.GetComponent<StimulatorLogic>().enabled = true;
		base.GetComponent<DamagableLogic>().isDamagable = true;
		ExecuteEvents.Execute<IActive>(base.gameObject, null, delegate(IActive x, BaseEventData y)
		{
			x.SetActive(true);
		});
		cage.layer = LayerMask.NameToLayer("Default");
		if (HumanLogic.OnHumanClimbedUp != null)
		{
			HumanLogic.OnHumanClimbedUp();
		}
		// Set last; OnDeath and HandleOnStageFinished both read it.
		this.isOnCage = true;
		yield break;
	}

	/// <summary>
	/// Puts the human straight into the on-cage state without the climb, and clears isOneMoreHit,
	/// which CallForHelp reads.
	/// </summary>
	public void ActivateAll()
	{
		ExecuteEvents.Execute<IActive>(base.gameObject, null, delegate(IActive x, BaseEventData y)
		{
			x.SetActive(true);
		});
		base.GetComponent<DamagableLogic>().isDamagable = true;
		this.isOnCage = true;
		this.isInCage = false;
		this.isOneMoreHit = false;
	}

	/// <summary>
	/// Frees the human where it stands: active, damageable with 1 HP and on ground space. isOnCage
	/// stays false, so dying later still turns it into a zombie.
	/// </summary>
	public void OnCageBroken(GameObject cage)
	{
		this.isInCage = false;
		base.GetComponent<StimulatorLogic>().enabled = true;
		ExecuteEvents.Execute<IActive>(base.gameObject, null, delegate(IActive x, BaseEventData y)
		{
			x.SetActive(true);
		});
		base.GetComponent<DamagableLogic>().isDamagable = true;
		base.GetComponent<DamagableLogic>().CurrentHP = 1;
		base.GetComponent<DamagableLogic>().unitSpaceType = UnitSpaceType.ground;
	}

	void IDeath.OnDeath(int deadWay = 0, bool random = true)
	{
		// A human standing on its cage never converts.
		if (this.isOnCage)
		{
			return;
		}
		base.StartCoroutine(this.TurnIntoZombie());
	}

	void IDeath.OnDisappear()
	{
	}

	/// <summary>
	/// Spawns the zombie one tier above the human, hidden and with its collider off, posed at the
	/// end of its fall using the human's DeadWay value. It then alternates the two skins, showing
	/// each for interval seconds and shrinking interval by 0.6 each round. Starting at 0.4 this
	/// gives 0.4, 0.24, 0.144, 0.0864 and 0.05184, five rounds of about 1.84 s in total. Then the
	/// zombie stands, is activated and registered with the stage, and the human is destroyed.
	/// </summary>
	private IEnumerator TurnIntoZombie()
	{
		float interval = 0.4f;
		yield return new WaitForSeconds(0.5f);
		this.transferredZombie = Singleton<ZombiePool>.Instance.Spawn("Boy", base.transform.position, base.transform.rotation, base.transform.parent, 1f, this.Tier + 1, ElementType.None);
		this.transferredZombie.transform.localScale = base.transform.localScale;
		SkinnedMeshRenderer zombieSkin = this.transferredZombie.GetComponentInChildren<SkinnedMeshRenderer>();
		Collider zombieCol = this.transferredZombie.GetComponent<Collider>();
		zombieSkin.enabled = false;
		zombieCol.enabled = false;
		ZA_Manager zaManager = this.transferredZombie.GetComponent<ZA_Manager>();
		if (zaManager != null)
		{
			zaManager.clearAttachments();
			zaManager.maxAttachmentsOnAZombie = 0;
		}
		float deadway = base.GetComponentInChildren<Animator>().GetFloat("DeadWay");
		this.transferredZombie.GetComponentInChildren<Animator>().SetFloat("FallWay", deadway);
		this.transferredZombie.GetComponentInChildren<Animator>().Play("FallDown", -1, 1f);
		while (interval > 0.05f)
		{
			this.humanSkin.enabled = true;
			zombieSkin.enabled = false;
			yield return new WaitForSeconds(interval);
			// Positions are copied back and forth so both bodies stay together while either one
			// moves.
			this.transferredZombie.transform.position = base.transform.position;
			this.humanSkin.enabled = false;
			zombieSkin.enabled = true;
			yield return new WaitForSeconds(interval);
			base.transform.position = this.transferredZombie.transform.position;
			interval *= 0.6f;
		}
		zombieCol.enabled = true;
		this.transferredZombie.GetComponentInChildren<Animator>().Play("StandUp");
		ExecuteEvents.Execute<IActive>(this.transferredZombie, null, delegate(IActive x, BaseEventData y)
		{
			x.SetActive(true);
		});
		ExecuteEvents.Execute<IEvolvable>(this.transferredZombie, null, delegate(IEvolvable x, BaseEventData y)
		{
			x.SetTier(this.Tier + 1);
		});
		SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(this.transferredZombie);
		if (this.onHumanTransferToZombie != null)
		{
			this.onHumanTransferToZombie(base.gameObject, this.transferredZombie);
		}
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	/// <summary>
	/// isCalling stays true for the whole coroutine, so HandleOnEnterPhase never starts a second
	/// one.
	/// </summary>
	private IEnumerator CallForHelp()
	{
		this.isCalling = true;
		yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
		// After the random delay it waits out any cinematic, then waits 2 more seconds.
		yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InCinematic);
		yield return new WaitForSeconds(2f);
		string[] dialogList = Singleton<TextDatabase>.Instance.dialogData.human_ranger_callhelp;
		while (this.isInCage)
		{
			int dialogIndex;
			if (!this.isOneMoreHit)
			{
				// Integer Random.Range excludes its max, so normal calls draw from every line
				// except the last, which is kept for isOneMoreHit; for example, 5 lines give index
				// 0 to 3.
				dialogIndex = UnityEngine.Random.Range(0, dialogList.Length - 1);
			}
			else
			{
				dialogIndex = dialogList.Length - 1;
			}
			// isShutup hides the bubble but keeps the loop running.
			if (!this.isShutup)
			{
				Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(base.transform.position, Vector2.up * 3f, dialogList[dialogIndex], DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.normal, 1f, 2f, 1f);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 4f));
		}
		this.isCalling = false;
		yield break;
	}

	public UIDialogBubble Speak(string str, float min = 2f, float max = 3f)
	{
		return Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(base.transform.position, Vector2.up * 3f, str, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, min, max, DialogManager.worldCanvasSmallBubbleSize);
	}

	/// <summary>
	/// Starts calling only for the level this human is parented under, from phase 1 on. The human
	/// must still be caged, off the ship, allowed to call and not already calling.
	/// </summary>
	private void HandleOnEnterPhase(LevelLogic level, int phase)
	{
		if (this.isOnShip || !this.isInCage)
		{
			return;
		}
		if (level.LevelID == base.GetComponentInParent<LevelLogic>().LevelID)
		{
			if (phase >= 1 && this.isInCage && !this.isCalling && this.doCallForHelp)
			{
				base.StartCoroutine(this.CallForHelp());
			}
		}
	}

	private void HandleOnStageFinished(int stageId)
	{
		// A human on the ship reacts only to the last stage; with 5 stages, only stageId 4 passes.
		if (this.isOnShip && stageId < SingleInstance<BattleController>.Instance.TotalStageNum - 1)
		{
			return;
		}
		// Only a living human on its cage celebrates, turned to face world forward.
		if (this.isOnCage && !base.GetComponent<IHealth>().IsDead)
		{
			base.transform.rotation = Quaternion.identity;
			base.GetComponentInChildren<Animator>().Play("Celebrate");
		}
	}

	protected virtual void OnEnable()
	{
		LevelLogic.OnEnterPhase += this.HandleOnEnterPhase;
		BattleController.OnStageFinishedCallbackList.Add(new Action<int>(this.HandleOnStageFinished));
	}

	/// <summary>
	/// Resets faint, fall, airborne and rigidbody state and movability, so a re-enabled object
	/// starts clean. The faint start time is set far in the past with zero duration.
	/// </summary>
	protected virtual void OnDisable()
	{
		base.StopAllCoroutines();
		this.isCalling = false;
		this.IsFallDown = false;
		this.InFaint = false;
		this.isInTheAir = false;
		this.isActivated = false;
		this.ConstraintRigidbody();
		this.lastEnterFaintTime = -99f;
		this.faintDuration = 0f;
		ExecuteEvents.Execute<IMovable>(base.gameObject, null, delegate(IMovable x, BaseEventData y)
		{
			x.IsMovable = true;
		});
		LevelLogic.OnEnterPhase -= this.HandleOnEnterPhase;
		// Removing a fresh delegate works because delegates compare equal by target and method.
		BattleController.OnStageFinishedCallbackList.Remove(new Action<int>(this.HandleOnStageFinished));
	}

	protected virtual void Awake()
	{
		this.m_Collider = base.GetComponent<Collider>();
		this.m_Rigidbody = base.GetComponent<Rigidbody>();
		this.characterMove = base.GetComponent<IMovable>();
		this.characterAttackable = base.GetComponent<BasicCharacterRangeAttack>();
		// Saved before SetActive or FreeRigidboy change the constraints.
		this.m_RigidboyContraints = this.m_Rigidbody.constraints;
		this.initDrag = this.m_Rigidbody.drag;
		this.initAngularDrag = this.m_Rigidbody.angularDrag;
		this.m_Audio = base.GetComponent<AudioSource>();
		this.characterHealth = base.GetComponent<IHealth>();
		this.invulnerable = base.GetComponent<IInvulnerable>();
		this.m_Rigidbody.centerOfMass = Vector3.up * 0.75f;
		this.characterBody = base.GetComponent<GenericCharacterBody>();
		this.effectable = base.GetComponent<IEffectable>();
		// Replaces whatever accelerateParam was given in the inspector.
		this.accelerateParam = new BattleEffect.BasicParam(5f, 1.5f, false);
	}

	protected virtual void Update()
	{
		// Inactive humans skip the fall and faint timers entirely.
		if (!this.IsActivated)
		{
			return;
		}
		if (this.resetColliderAfterFalldownTimer > 0f)
		{
			this.resetColliderAfterFalldownTimer -= Time.deltaTime;
		}
		else if (this.resetColliderAfterFalldownTimer < 0f)
		{
			this.resetColliderAfterFalldownTimer = 0f;
			if (this.isFallDown)
			{
				this.ToggleCollider(true);
			}
		}
		// The faint ends once elapsed time reaches faintDuration; ExitFaint then stands the body
		// up if it has fallen.
		if (this.inFaint && Time.time - this.lastEnterFaintTime >= this.faintDuration)
		{
			this.ExitFaint();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (this.isInTheAir)
		{
			// Builds a one-bit mask from the collider's layer and tests it against the ground
			// layer mask.
			if (CustomMethods.HasLayer(1 << collision.collider.gameObject.layer, GlobalSettings.groundLayer))
			{
				this.isInTheAir = false;
				this.IsFallDown = true;
				ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
				{
					x.OnAnimFallDown(FallDownAnimWay.random);
				});
				Vector3 eulerAngles = base.transform.rotation.eulerAngles;
				// Keeps only yaw, so the body lies flat whatever its tumble in the air.
				eulerAngles.x = (eulerAngles.z = 0f);
				base.transform.rotation = Quaternion.Euler(eulerAngles);
				this.FreezeRigidbody();
				if (this.dropOnGroundFXPrefab != null)
				{
					SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.dropOnGroundFXPrefab, base.transform.position, this.dropOnGroundFXPrefab.transform.rotation, null);
				}
				if (this.OnFallOnGround != null)
				{
					Action<GameObject, CharacterPhysics> onFall = this.OnFallOnGround;
					this.OnFallOnGround = null;
					onFall(base.gameObject, this);
				}
			}
		}
	}

	/// <summary>
	/// On the first activation it clones the zombie template named by zombieName, giving this human
	/// its own attribute instance. It sets tier 1 on easy and 2 otherwise, and applies the same
	/// constraint mask as FreezeRigidbody. Deactivating only clears the flag.
	/// </summary>
	public override void SetActive(bool active)
	{
		if (this.isActivated != active)
		{
			if (active)
			{
				if (this.zombieInstance == null)
				{
					Zombie instance = Singleton<ZombiePool>.Instance.GetZombie(this.zombieName).Clone();
					ExecuteEvents.Execute<IAttributeContainerReference<Character>>(base.gameObject, null, delegate(IAttributeContainerReference<Character> x, BaseEventData y)
					{
						x.SetClassInstance(instance);
					});
				}
				int tier = (SingleInstance<BattleController>.Instance.CurrentDifficulty != LevelDifficulty.normal) ? 2 : 1;
				ExecuteEvents.Execute<IEvolvable>(base.gameObject, null, delegate(IEvolvable x, BaseEventData y)
				{
					x.SetTier(tier);
				});
				this.m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
			}
			this.isActivated = active;
		}
	}

	public override void EnterPhase(int phase)
	{
	}

	public virtual void SetClassInstance(Character instance)
	{
		// The instance must be a Zombie; the cast throws otherwise.
		this.zombieInstance = (Zombie)instance;
		this.zombieInstance.MyGameObject = base.gameObject;
		ExecuteEvents.Execute<IElemental>(base.gameObject, null, delegate(IElemental x, BaseEventData y)
		{
			x.SetElement(this.zombieInstance.BaseElement);
		});
	}

	public virtual Character GetClassInstance()
	{
		return this.zombieInstance;
	}

	public void SetTier(int _tier)
	{
		// For example, 5 with MaxTier 3 gives 3, and 0 gives 1; MaxHP then follows the HP
		// attribute at the new tier.
		int num = Mathf.Clamp(_tier, 1, this.MaxTier);
		if (this.zombieInstance != null)
		{
			this.zombieInstance.SetTier(num);
		}
		ExecuteEvents.Execute<IHealth>(base.gameObject, null, delegate(IHealth x, BaseEventData y)
		{
			x.MaxHP = (int)this.zombieInstance.GetAttribute(AttributeName.HP).CurrentValue;
		});
	}

	public int Tier
	{
		get
		{
			// Before an instance exists, Tier reads 1 and MaxTier reads 3.
			if (this.zombieInstance != null)
			{
				return this.zombieInstance.Tier;
			}
			return 1;
		}
	}

	public int MaxTier
	{
		get
		{
			if (this.zombieInstance != null)
			{
				return this.zombieInstance.MaxTier;
			}
			return 3;
		}
		set
		{
			if (this.zombieInstance != null)
			{
				this.zombieInstance.MaxTier = value;
			}
		}
	}

	public bool CanAffectPhysicalEffect
	{
		get
		{
			return this.canAffectPhysicalEffect;
		}
	}

	public bool InFaint
	{
		get
		{
			return this.inFaint;
		}
		set
		{
			this.inFaint = value;
		}
	}

	public bool IsFallDown
	{
		get
		{
			return this.isFallDown;
		}
		set
		{
			this.isFallDown = value;
		}
	}

	public float FaintDuration
	{
		get
		{
			return this.faintDuration;
		}
		set
		{
			this.faintDuration = value;
		}
	}

	public float RestFaintDuration
	{
		get
		{
			// Negative once the faint has expired; after OnDisable it is far below zero.
			return this.faintDuration - (Time.time - this.lastEnterFaintTime);
		}
	}

	public void RefreshTimer()
	{
		this.lastEnterFaintTime = Time.time;
	}

	public float HitRecoveryTimeMultiplier
	{
		set
		{
			this.hitRecoverTimeMultiplier = value;
		}
	}

	/// <summary>
	/// A first faint always starts. During a faint, a new one replaces it only if longer than the
	/// time left. For example, a 10 s faint entered 4 s ago has 6 s left: 5 is rejected and returns
	/// false, while 8 restarts it with 8 s.
	/// </summary>
	public bool EnterFaint(float duration)
	{
		if (!this.InFaint)
		{
			this.InFaint = true;
			this.faintDuration = duration;
			this.lastEnterFaintTime = Time.time;
			return true;
		}
		if (duration > this.RestFaintDuration)
		{
			this.faintDuration = duration;
			this.lastEnterFaintTime = Time.time;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Restores constraints and collider before choosing between the stand-up and unfaint
	/// animations.
	/// </summary>
	public virtual void ExitFaint()
	{
		if (this.InFaint)
		{
			this.InFaint = false;
			this.faintDuration = 0f;
			this.ConstraintRigidbody();
			this.ToggleCollider(true);
			if (this.isFallDown)
			{
				this.GetUp();
			}
			else
			{
				ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
				{
					x.OnAnimUnfaint();
				});
			}
		}
	}

	/// <summary>
	/// Ignored when the body is immune to physical effects, invulnerable, dead, or already fainted
	/// for longer than duration. An existing fall-down is never restarted. Equipment stays
	/// unequipped until GetUp.
	/// </summary>
	public void FallDown(float duration = 10f, bool disableCollider = true, bool playAnim = true, FallDownAnimWay falldownAnimWay = FallDownAnimWay.random)
	{
		if (!this.canAffectPhysicalEffect)
		{
			return;
		}
		if (base.GetComponent<IInvulnerable>().Invulnerable)
		{
			return;
		}
		if (this.inFaint && this.RestFaintDuration > duration)
		{
			return;
		}
		if (this.characterHealth.IsDead)
		{
			return;
		}
		if (!this.isFallDown)
		{
			this.IsFallDown = true;
			if (playAnim)
			{
				ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
				{
					x.OnAnimFallDown(falldownAnimWay);
				});
			}
			this.EnterFaint(duration);
			if (disableCollider)
			{
				// Update re-enables the collider after about 0.5 s.
				this.resetColliderAfterFalldownTimer = 0.5f;
				this.ToggleCollider(false);
			}
			ExecuteEvents.Execute<IEquipmentOwner>(base.gameObject, null, delegate(IEquipmentOwner x, BaseEventData y)
			{
				x.UnequipAll();
			});
		}
	}

	/// <summary>
	/// The stand-up animation plays only when activated, but the fall state and equipment are
	/// restored either way.
	/// </summary>
	public void GetUp()
	{
		if (this.characterHealth.IsDead)
		{
			return;
		}
		if (this.isActivated)
		{
			ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
			{
				x.OnAnimStandUp();
			});
		}
		this.IsFallDown = false;
		ExecuteEvents.Execute<IEquipmentOwner>(base.gameObject, null, delegate(IEquipmentOwner x, BaseEventData y)
		{
			x.EquipAll();
		});
	}

	/// <summary>
	/// Removes all constraints and drag so physics can throw the body. It stays marked airborne
	/// until OnCollisionEnter sees the ground layer, which invokes the callback added here.
	/// </summary>
	public bool BlowIntoAir(float duration, bool enableCollider, Action<GameObject, CharacterPhysics> delegateOnFallOnGround)
	{
		if (!this.canAffectPhysicalEffect)
		{
			return false;
		}
		this.FreeRigidboy();
		this.isInTheAir = true;
		this.EnterFaint(duration);
		this.ToggleCollider(enableCollider);
		this.OnFallOnGround += delegateOnFallOnGround;
		base.gameObject.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
		return true;
	}

	public void EnterHitRecovery(float faintTime, HitDegree hitDegree = HitDegree.mid, HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false)
	{
		// Hits weaker than hitDefense in enum order, or landing during invulnerability, do
		// nothing. While fainted, only a fallen body replays the hit animation. Otherwise the
		// faint lasts faintTime times the multiplier, so 1 s at 0.5 gives 0.5 s; a multiplier of 0
		// plays the hit without any faint.
		if ((int)hitDegree >= (int)this.hitDefense && !this.invulnerable.Invulnerable)
		{
			if (this.inFaint)
			{
				if (this.isFallDown)
				{
					ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
					{
						x.OnAnimHit(hitAnimWay, false, false);
					});
				}
			}
			else
			{
				if (this.hitRecoverTimeMultiplier > 0f)
				{
					this.EnterFaint(faintTime * this.hitRecoverTimeMultiplier);
				}
				ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate(CharacterAnim x, BaseEventData y)
				{
					x.OnAnimHit(hitAnimWay, false, false);
				});
			}
		}
	}

	public HitDegree MyHitDegree
	{
		get
		{
			return this.hitDefense;
		}
		set
		{
			this.hitDefense = value;
		}
	}

	public Rigidbody CurrentRigidbody
	{
		get
		{
			return this.m_Rigidbody;
		}
	}

	public bool IsOnGround
	{
		get
		{
			return base.transform.position.y == 0f;
		}
	}

	public Action<GameObject, CharacterPhysics> delegateOnFallOnGround
	{
		get
		{
			return this.OnFallOnGround;
		}
		set
		{
			this.OnFallOnGround = value;
		}
	}

	public virtual void FreeRigidboy()
	{
		// None unlocks every position and rotation axis.
		this.m_Rigidbody.constraints = RigidbodyConstraints.None;
		this.m_Rigidbody.drag = 0f;
	}

	public virtual void ConstraintRigidbody()
	{
		this.m_Rigidbody.constraints = this.m_RigidboyContraints;
		this.m_Rigidbody.drag = this.initDrag;
		this.m_Rigidbody.angularDrag = this.initAngularDrag;
	}

	public virtual void FreezeRigidbody()
	{
		this.m_Rigidbody.velocity = Vector3.zero;
		// Same mask that SetActive applies on activation.
		this.m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		this.m_Rigidbody.drag = this.initDrag;
		this.m_Rigidbody.angularDrag = this.initAngularDrag;
	}

	public virtual void ToggleCollider(bool enable)
	{
		// A missing collider is logged rather than thrown.
		try
		{
			this.m_Collider.enabled = enable;
		}
		catch (NullReferenceException exception)
		{
			Debug.LogException(exception);
		}
	}

	private void ResetPhysics()
	{
		this.ToggleCollider(true);
		this.ConstraintRigidbody();
		this.CurrentRigidbody.isKinematic = false;
	}

	/// <summary>
	/// Each hit heals ballHitHealAmount. The accelerate effect, sourced from the current player's
	/// hero, is added only if not already present, so repeated hits don't stack it.
	/// </summary>
	public void OnBallHit(Collider ball, Vector3 position)
	{
		if (!this.enableBallHitBuff)
		{
			return;
		}
		ExecuteEvents.Execute<IHealth>(base.gameObject, null, delegate(IHealth x, BaseEventData y)
		{
			x.OnHealed(this.ballHitHealAmount);
		});
		if (!this.effectable.ContainsEffect(BattleEffectName.accelerate))
		{
			BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
			battleEffect.param = this.accelerateParam;
			this.effectable.Add(battleEffect, false);
		}
	}
}

/*
 * Drives a summoned flying unit that hunts enemies, drops bombs on them and then leaves. While
 * active, Update drops an invalid target and searches for the nearest enemy at fixed intervals.
 * Between searches it wanders around the stage's main zone. With a valid target it chases to a
 * point above it and drops a bomb whenever it is within horizontal range and off cooldown. When
 * the bomb count set in OnEnable runs out, FlyAway deactivates the unit, lifts it away for three
 * seconds and returns it to the battle pool. From level 4, a periodic flame burns nearby enemies
 * for as long as the unit stays active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Balloon : MonoBehaviour, IHasOwner<Character>, IMovable, IAttackable, IActive
{
	public GameObject bombPrefab;
	/// <summary>
	/// Sets the bomb count through maxBombNum, turns on flame mode from 4 and shuts down the
	/// stimulator from 5.
	/// </summary>
	public int level = 1;
	public int maxBombNum_base = 4;
	public int maxBombNum_growth = 1;

	//Movement
	[Header("Movement")]
	public float maxSpeed;
	public float minSpeed;
	public float accelerate;
	public float decelerate;
	private Vector3 direction;
	public GameObject fx_disappear;
	public float attackRange = 1.5f;
	public float heightAboveTarget = 1.5f;
	public float rotateSpeed = 360f;

	public float wanderTime = 8f;
	/// <summary>
	/// Starting far in the past lets the first timed check pass at once. lastFindTargetTime and
	/// lastDropBombTime use the same value, so the first search and the first bomb are not delayed.
	/// </summary>
	private float lastSetRandomDestTime = -99f;

	[Header("Find Target")]
	public float findTargetInterval = 3f;
	private float lastFindTargetTime = -99f;
	/// <summary>
	/// Once Start has allocated it, this holds at most ten overlap results, and any further
	/// colliders in range are not seen. flameTargetsHeap has the same limit.
	/// </summary>
	private Collider[] findTargetHeap = null;

	[Header("Bomb Mode")]
	public float attackInterval = 5f;
	private float lastDropBombTime = -99f;
	private GameObject currentBombPrefab;
	private int canDropBombNum;

	[Header("Flame Mode")]
	public ParticleSystem flame;
	public float flameDamageRadius = 2f;
	public BattleEffect.BasicParam burnParam;

	public DamageCalculator.Param flameDamageParam;
	public float flameDamageInterval = 1f;

	private Collider[] flameTargetsHeap;
	private CalculatedDamageData flameDamage;
	public float flameDamageMultiplier = 1f;

	private Animator anim;
	/// <summary>
	/// Move raises this each call until maxSpeed, after which isMaxSpeed latches and only
	/// deceleration applies. OnEnable, each bomb drop and each new target reset it to zero.
	/// </summary>
	private float curMovementSPeed = 0f;
	private bool isMaxSpeed = false;

	//Destination
	private Vector3 destination;
	private bool hasDestination;

	//Owner
	private Character owner;

	private bool isActive;

	private bool isMovable = true;

	//SFX
	[Header("SFX")]
	public AudioSource m_Audio;
	public AudioSource s_Audio;
	public AudioClip sfx_balloonSummoned;
	public AudioClip sfx_balloonDisappear;
	public AudioClip sfx_flameThrowerLoop;
	public AudioClip sfx_dropBomb;
	public AudioClip sfx_balloonDestroyed;

	private Vector3 tempMovement;

	private int maxBombNum
	{
		get
		{
			// With base 4 and growth 1, level 3 gives 4 + 2 * 1 = 6 bombs, and level 1 gives the
			// base alone.
			return maxBombNum_base + (level - 1) * maxBombNum_growth;
		}
	}

	void OnEnable()
	{
		// Resets the per-summon state, so an instance reused from the pool starts with a full bomb
		// count and zero speed.
		canDropBombNum = maxBombNum;
		curMovementSPeed = 0f;
		isMaxSpeed = false;
		IsAttackable = true;

		// OnDisable removes the same four subscriptions, so a disabled instance gets no events.
		BattleController.OnStageFinished += BattleController_OnStageFinished;
		BattleController.OnBattleOver += BattleController_OnBattleOver;
		HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;
		SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeStarted += SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted;

		//SFX
		AudioManager.PlayAudio (m_Audio, sfx_balloonSummoned, false);
	}

	void OnDisable()
	{
		//stop flame .. (for an unknown reason if the parent (charecer) is disabled during flame mode, the flame particle will not be .Stop()
		flame.Stop();

		BattleController.OnStageFinished -= BattleController_OnStageFinished;
		BattleController.OnBattleOver -= BattleController_OnBattleOver;
		HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;
		SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeStarted -= SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted;
	}

	void BattleController_OnStageFinished (int obj)
	{
		// Each of the four end events routes OnDeath to IDeath handlers on this same GameObject.
		// Balloon does not implement IDeath, so another component there must handle it.
		ExecuteEvents.Execute<IDeath> (gameObject, null, (x, y) => x.OnDeath(0, true));
	}

	void HeroFeverManager_OnEnterFever (bool obj)
	{
		ExecuteEvents.Execute<IDeath> (gameObject, null, (x, y) => x.OnDeath(0, true));
	}

	void SurvivalModeSpecialModeController_OnSurvivalModeSpecialModeStarted (SurvivalModeSpecialModeController obj)
	{
		ExecuteEvents.Execute<IDeath> (gameObject, null, (x, y) => x.OnDeath(0, true));
	}

	void BattleController_OnBattleOver(int arg1, bool arg2)
	{
		ExecuteEvents.Execute<IDeath> (gameObject, null, (x, y) => x.OnDeath(0, true));
	}

	// Use this for initialization
	void Start ()
	{
		// Both overlap buffers are created here, so the target search and the flame loop rely on
		// Start having run.
		anim = GetComponentInChildren <Animator>();
		flameTargetsHeap = new Collider[10];
		findTargetHeap = new Collider[10];
	}

	// Update is called once per frame
	void Update ()
	{
		if (isActive)
		{
			// A target that is null, inactive or no longer damagable is dropped. Dropping it also
			// clears hasDestination.
			if (!CanAttackTarget (attackTarget))
			{
				SetAttackTarget (null);
				// Searching comes first, then picking a new wander point, and otherwise the unit
				// drifts at half speed toward the stored destination. Move keeps using that stored
				// point even though hasDestination is false.
				if (Time.time - lastFindTargetTime >= findTargetInterval)
				{
					FindClosetTargetNearby ();
				}
				else if (Time.time - lastSetRandomDestTime > wanderTime)
				{
					lastSetRandomDestTime = Time.time;
					SetRandomPositionAsDestination();
				}
				else
				{
					direction = destination - transform.position;
					// Only the horizontal part of the direction is kept, so wandering never
					// changes altitude.
					direction.y = 0f;
					direction = direction.normalized;
					Move (direction, 0.5f);
				}
			}
			else if(!IsTargetWithinAttackRange)
			{
				// The destination is refreshed every frame to follow a moving target. Because y is
				// zeroed below, the height from SetDestination only affects DistanceToDestination
				// and never the flight itself.
				SetDestination(attackTarget.transform);
				direction = destination - transform.position;
				direction.y = 0f;
				direction = direction.normalized;
				Move(direction);
			}
			else if (!InCoolDown)
			{
				// In range but still cooling down, nothing is called, so the unit hovers in place.
				DropBomb ();
			}
		}
	}

	public void DropBomb()
	{
		if (canDropBombNum > 0)
		{
			SpawnBomb ();

			// After a drop the unit stops dead and has to accelerate again.
			curMovementSPeed = 0f;
			isMaxSpeed = false;
		}
		else
		{
			StartCoroutine (FlyAway());
		}
	}

	void SpawnBomb()
	{
		// The animation plays even when bombPrefab is null; only the drop and the counters depend
		// on the prefab.
		anim.Play ("Attack", -1, 0f);
		if (bombPrefab != null)
		{
			lastDropBombTime = Time.time;
			canDropBombNum--;

			//assign bom prefab for roll call
			currentBombPrefab = bombPrefab;
			//sfx
			AudioManager.PlayAudio (m_Audio, sfx_dropBomb, false);

			//drop bomb
			GameObject bomb = Instantiate (currentBombPrefab, transform.position, bombPrefab.transform.rotation);
			// The bomb is activated and handed this unit's owner through any IActive or IHasOwner
			// components it carries.
			ExecuteEvents.Execute<IActive>(bomb, null, (x,y) => x.SetActive(true));
			ExecuteEvents.Execute<IHasOwner<Character>>(bomb, null, (x,y) => x.SetOwner(owner));

			// The last bomb starts the departure right away.
			if (canDropBombNum <= 0)
			{
				StartCoroutine (FlyAway());
			}
		}
	}

	//After droping Bomb
	private IEnumerator FlyAway()
	{
		// Going through ExecuteEvents reaches this component's own SetActive(false) and any other
		// IActive component. Update then stops acting, and the flame loop ends after its current
		// wait.
		ExecuteEvents.Execute<IActive>(gameObject, null, (x,y) => x.SetActive(false));
		SetAttackTarget (null);
		//fly away
		SetDestination(transform.position + new Vector3 (1f, 20f, 0f));
		//fly for x seconds
		float timer = 3f;
		// WaitUntil checks the predicate once per frame, so each frame both counts down the three
		// seconds and moves at double speed. It finishes on the first check after the timer
		// reaches zero or below.
		yield return new WaitUntil (() =>
			{
				if (timer > 0f)
				{
					timer -= Time.deltaTime;
					Move ((destination - transform.position).normalized, moveSpeedMultiplier: 2f);
					return false;
				}
				else
				{
					return true;
				}
			}
		);

		//sfx
		AudioManager.PlayAudio (m_Audio, sfx_balloonDisappear, false);
		// The disappear effect spawns at the final position, and the object goes back to the pool
		// instead of being destroyed.
		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (fx_disappear, transform.position, transform.rotation);
		//remove self
		SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
	}

	private IEnumerator FlameModeCoroutine()
	{
		flame.Play();
		//sfx
		AudioManager.PlayAudio (s_Audio, sfx_flameThrowerLoop, true);

		// Damage is calculated once when the loop starts. Later changes to the owner or to
		// flameDamageMultiplier take effect only on the next activation.
		flameDamage = DamageCalculator.Calculate(owner, null, flameDamageMultiplier, gameObject, flameDamageParam);
		WaitForSeconds waitForDamage = new WaitForSeconds(flameDamageInterval);
		while (isActive)
		{

			Vector3 pos = transform.position;
			// The sphere is centred on the ground point below the unit, so its radius is measured
			// from y = 0 whatever the unit's altitude.
			pos.y = 0f;
			int count = Physics.OverlapSphereNonAlloc(pos, flameDamageRadius, flameTargetsHeap, GlobalSettings.enemyLayer);
			for (int i = 0; i < count; i++)
			{
				GameObject target = flameTargetsHeap[i].gameObject;
				// Every collider found, ten at most, takes damage on each tick, waiting
				// flameDamageInterval between ticks.
				ExecuteEvents.Execute<IOnAppyDamage> (target, null, (x,y) => x.OnApplyDamage (flameDamage, true));
				if (ExecuteEvents.CanHandleEvent<IEffectable> (target))
				{
					IEffectable effectable = target.GetComponent <IEffectable> ();
					BattleEffect burn = effectable.GetEffect (BattleEffectName.burn);
					// An existing burn gains one stack. Otherwise a new burn is taken from the
					// pool with the owner as its source, and nothing is added if the pool returns
					// null.
					if (burn != null)
					{
						burn.AddStack (1);
					}
					else
					{
						burn = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.burn, burnParam, owner);
						if (burn != null)
						{
							effectable.Add (burn);
						}
					}
				}
			}

			yield return waitForDamage;
		}

		// This is reached once isActive turns false; it stops the particles and the looping audio.
		flame.Stop();
		AudioManager.Stop (s_Audio);
	}

	//IActivatable
	public void SetActive (bool active)
	{
		isActive = active;

		// Only calls with true at level 4 or above start a flame loop. The loop
		// body runs only while isActive.
		if (level >= 4 && active)
		{
			StartCoroutine (FlameModeCoroutine ());
		}

		//Disable Stimulator
		if (level >= 5)
		{
			// At level 5 or above this runs on both true and false calls, so the stimulator stays
			// off and will not restart on its own start.
			StimulatorLogic stimulator = GetComponent <StimulatorLogic> ();
			if (stimulator != null)
			{
				stimulator.activateOnStart = false;
				stimulator.SetActive (false);
			}
		}
	}

	public bool IsActivated
	{
		get
		{
			return isActive;
		}
	}

	//IHasOwner
	public void SetOwner(Character _sender)
	{
		owner = _sender;
	}

	public Character GetOwner()
	{
		return owner;
	}

	private Vector3 GetClosetPositionNearTarget (Transform _transform)
	{
		Vector3 closetPosition = _transform.position;
		// Keeps this unit's own height and takes only the target's horizontal position.
		closetPosition.y = transform.position.y;
		return closetPosition;
	}

	//IDestinationHaver//IPathfindingAgent
	public void SetDestination (Vector3 _destination)
	{
		hasDestination = true;
		destination = _destination;
	}

	public void SetDestination (Transform _transform)
	{
		if (_transform == null)
		{
			ClearDestination ();
			return;
		}

		Vector3 pos = _transform.position;
		// With the physical top at y 2 and heightAboveTarget 1.5, the destination y is 3.5. A top
		// below ground is clamped to 0, which gives 1.5.
		Vector3 topPoint = ObjectPhysicScale.GetGameObjectPhysicTop (_transform.gameObject);
		topPoint.y = Mathf.Max (0f, topPoint.y);
		pos.y = heightAboveTarget + topPoint.y;
		SetDestination (pos);
	}

	public void ClearDestination()
	{
		hasDestination = false;
	}

	//movement
	public void Move (Vector3 direction, float moveSpeedMultiplier = 1f)
	{
		//if it has not reached max speed, keep speading up
		if (!isMaxSpeed)
		{
			// Acceleration is added once per call and is not scaled by deltaTime. With maxSpeed 5
			// and accelerate 2, the speed runs 2, 4, 6, and the next call clamps it to 5 and
			// latches isMaxSpeed.
			if (curMovementSPeed < maxSpeed)
			{
				curMovementSPeed += accelerate;
			}
			else if (curMovementSPeed >= maxSpeed)
			{
				curMovementSPeed = maxSpeed;
				isMaxSpeed = true;
			}
		}
		//once reached max speed come down to minimum speed
		else
		{
			// Past max speed, each call slows by decelerate, but only within 1.5 of the
			// destination measured in 3D. It stops once minSpeed is reached or passed.
			if (DistanceToDestination < 1.5f && curMovementSPeed > minSpeed)
			{
				curMovementSPeed -= decelerate;
			}
		}

		tempMovement = direction * curMovementSPeed * moveSpeedMultiplier * Time.deltaTime;
		// The step is applied only when its end point lies inside the stage's main zone. Otherwise
		// the unit stays put but still turns.
		if (Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, transform.position + tempMovement))
		{
			transform.Translate(tempMovement, Space.World);
		}

		direction.y = 0f;
		Quaternion aim = Quaternion.LookRotation (direction, Vector3.up);
		// A lerp factor of 5 * deltaTime closes part of the remaining angle each frame, so the
		// turn eases out.
		transform.rotation = Quaternion.Lerp (transform.rotation, aim, 5f * Time.deltaTime); //smooth rotate
	}

	//return true if rotated befor the target
	public bool RotateTo (Vector3 target, float rotateSpeedMultiplier = 1f)
	{
		// Converts degrees per second into radians for this frame: 360 at 60 fps is about 0.105
		// radians.
		float maxRadiansDelta = rotateSpeed * rotateSpeedMultiplier * Mathf.Deg2Rad * Time.deltaTime;
		Vector3 xzdirection = target - transform.position;
		xzdirection.y = 0f;
		Vector3 dir = Vector3.RotateTowards(transform.forward, xzdirection, maxRadiansDelta, 0f);
		dir.y = 0f;
		transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

		// Returns true once the horizontal facing is within 5 degrees of the target.
		return Vector3.Angle(transform.forward, xzdirection) < 5f; //rotated before the target
	}

	public void SetRandomPositionAsDestination()
	{
		Rect2D mainZone =  SingleInstance<BattleController>.Instance.CurrentStage.MainZone;
		// The point comes from Rect2D with a border gap of 2 inside the current stage's main zone.
		Vector3 aroundPosition =  Rect2D.GetRandomLocation (mainZone, borderGap: 2f);
		SetDestination (aroundPosition);
	}

	//IMovable
	public bool IsMovable
	{
		get
		{
			return isMovable;
		}
		set
		{
			isMovable = value;
		}
	}

	public float CurrentMovementSpeed
	{
		get
		{
			return curMovementSPeed;
		}
	}

	//IDestinationHaver
	public bool HasDestination
	{
		get
		{
			return hasDestination;
		}
	}

	public Vector3 CurrentDestination
	{
		get
		{
			return destination;
		}
		set
		{
			destination = value;
		}
	}

	public LayerMask UnwalkableLayer		//IPathfindingAgent
	{
		get
		{
			// -1 converts to a mask with every layer bit set.
			return(-1);
		}
	}

	protected float DistanceToDestination
	{
		get
		{
			// Uses full 3D distance, including height, unlike the horizontal range checks.
			return Vector3.Distance (transform.position, destination);
		}
	}

	//Attackable
	private GameObject attackTarget;

	public bool CanAttackTarget(GameObject target)
	{
		// activeSelf checks only the object's own flag, not whether its parents are active.
		if (target == null || !target.activeSelf)
		{
			return false;
		}

		IDamagable damagable = target.GetComponent<IDamagable>();
		if (damagable == null || !damagable.IsDamagable)
		{
			return false;
		}

		return true;
	}

	private bool FindClosetTargetNearby()
	{
		lastFindTargetTime = Time.time;
		Vector3 pos = transform.position;
		pos.y = 0f;
		// Uses a fixed radius of 40 from the ground point. The 9999 start lets the first candidate
		// win, and on equal distances the earlier collider is kept.
		float range = 40f;
		float closetTargetDistance = 9999f;
		int count = Physics.OverlapSphereNonAlloc(pos, range, findTargetHeap, AttackableLayer);
		GameObject closetTarget = null;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Collider targetCollider = findTargetHeap[i];
				// Skips the unit's own collider.
				if (targetCollider.gameObject != gameObject)
				{
					float distance = CustomMethods.GetHorizontalDistance(pos, targetCollider.transform.position);
					if (distance < closetTargetDistance)
					{
						closetTargetDistance = distance;
						closetTarget = targetCollider.gameObject;
					}
				}

			}
		}

		if (closetTarget != null)
		{
			SetAttackTarget(closetTarget);
			return true;
		}
		else
		{
			SetAttackTarget(null);
			return false;
		}
	}

	public bool IsTargetWithinAttackRange
	{
		get
		{
			if (attackTarget == null)
			{
				return false;
			}

			// Comparing squared values avoids a square root: a range of 1.5 compares against 2.25.
			return CustomMethods.GetSquaredHorizontalDistance (transform.position, attackTarget.transform.position) <= AttackRange * AttackRange;
		}
	}

	public Vector3 GetClosetPositionNearTarget(GameObject target)
	{
		return GetClosetPositionNearTarget(target.transform);
	}

	public bool SetAttackTarget(GameObject target)
	{
		attackTarget = target;

		// Any non-null target resets the speed, so each approach starts from zero.
		if (target != null)
		{
			//reset movement speed
			curMovementSPeed = 0f;
			isMaxSpeed = false;

			SetDestination(target.transform);
		}
		else
		{
			ClearDestination();
		}
		return true;
	}

	public void StopAttack()
	{

	}

	public GameObject AttackTarget
	{
		get
		{
			return attackTarget;
		}
	}

	public bool IsAttacking
	{
		get;
		set;
	}

	public float AttackInterval
	{
		get
		{
			return attackInterval;
		}
	}

	public LayerMask AttackableLayer
	{
		get
		{
			return (LayerMask)GlobalSettings.enemyLayer;
		}
	}

	public float AttackRange
	{
		get
		{
			return attackRange;
		}
	}

	public bool InCoolDown
	{
		get
		{
			// With an interval of 5 and the last drop at time 10, cooldown lasts until time 15.
			return Time.time - lastDropBombTime < attackInterval;
		}
	}

	public bool IsAttackable{ get; set;}

	public int Damage
	{
		get
		{
			return 1;
		}
	}

	public float DistanceToTarget
	{
		get
		{
			if (attackTarget != null)
			{
				return CustomMethods.GetHorizontalDistance(transform.position, attackTarget.transform.position);
			}
			// 99 stands in for distance when there is no target.
			return 99f;
		}
	}
}

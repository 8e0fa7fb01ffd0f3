/*
 * Melee attacker that each frame checks whether it may act and validates or replaces its target.
 * It then starts either a charge coroutine, which dashes at a player whose path is clear, or a
 * melee coroutine once it is in range and out of cooldown. Both coroutines set isAttacking and
 * fire a CharacterAnim attack. The animation later calls OnAttackAnimHit, which clears
 * isAttacking, damages everything in a sphere in front of the character and plays a sound. Damage,
 * range and interval come from the Character's attributes, with fixed fallbacks, and distance is
 * measured to the closest point on the target's collider, refreshed at most once a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System;

public class BasicCharacterMeleeAttack : AbstracterCharacterAttackable
{

	public AudioClip[] sfx_melee_attack;
	public LayerMask specialSFXLayer;
	public AudioClip[] sfx_melee_attackOnSpecialLayer;
	public float attackAreaRadius = 0.3f;

	public enum AttackWay
	{ 
		normal, charge
	}

	[Header("Charge")]
	public float chargeDistance = 3.5f;
	public float attackAnimDistanceBeforeReachAttackRange = 0.5f;
	public float chargeSpeedMultiplier = 5f;

	protected bool hasCharged = false;
	protected RaycastHit chargeRaycastHit;
	/// <summary>
	/// The line-of-sight raycast for a charge runs at most once every rayCastInterval seconds, not
	/// every frame.
	/// </summary>
	protected float lastChargeRaycastTime= -99f;
	protected float rayCastInterval= 0.5f;
	protected bool isCharging = false;
	protected IFlipperHittable flipperHittable;
	protected IMovable movable;
	protected IPathMovable pathMovable;
	protected IFaintable faintable;
	protected IStimulatable stimulatable;
	protected ICrawl crawl;
	protected ISpellCaster spellCaster;
	protected Collider[] damagableTargetsInAttackArea;
	protected float lastUpdateClosetPointTime = -99f;
	protected float updateClosetPointInterval = 1f;
	protected CustomAttribute attribute_Damage;
	protected CustomAttribute attribute_AttackInterval;
	protected CustomAttribute attribute_AttackRange;
	/// <summary>
	/// Becomes true once a valid target has been seen; after that, an enemy-layer character falls
	/// back to the ship when it loses its target.
	/// </summary>
	protected bool hasSetTarget = false;
	/// <summary>
	/// Used by CanCharge to allow at most one charge every 5 seconds.
	/// </summary>
	private float lastChargeTime = -99f;


	/// <summary>
	/// Looks up the attribute once and caches it, returns 1 if no character or attribute is found,
	/// and otherwise truncates the current value to an int.
	/// </summary>
	public override int Damage
	{
		get {
			if (attribute_Damage == null)
			{
				if (characterRef.GetClassInstance() != null)
				{
					attribute_Damage = characterRef.GetClassInstance().GetAttribute(E_AttributeType.charcter_Damage);
				}
				else
				{
					Debug.LogError("Failed to get character_Damage attribute: no character found");
				}
			}
			if (attribute_Damage == null) return 1;
			return (int)attribute_Damage.CurrentValue;
		}
	}

	public override float AttackRange
	{
		get {
			if (attribute_AttackRange == null &&
				characterRef.GetClassInstance() != null)
			{
				attribute_AttackRange = characterRef.GetClassInstance().GetAttribute(E_AttributeType.charcter_AttackRange);
			}
			if (attribute_AttackRange == null) return 1f;
			return attribute_AttackRange.CurrentValue;
		}
	}

	/// <summary>
	/// Floored at 0.2 seconds, so an attribute value of 0.05 gives 0.2; if no attribute is found, 5
	/// is used.
	/// </summary>
	protected override float AttackInterval
	{
		get {
			if (attribute_AttackInterval == null)
			{
				if (characterRef.GetClassInstance() != null)
				{
					attribute_AttackInterval = characterRef.GetClassInstance().GetAttribute(E_AttributeType.charcter_AttackInterval);
				}
				else
				{
					Debug.LogError("Failed to get character_MovementSpeed attribute: no character found");
				}
			}
			if (attribute_AttackInterval == null) return 5f;
			return Mathf.Max(0.2f, attribute_AttackInterval.CurrentValue);
		}
	}


	public override bool IsAttackable
	{
		get { 
			// The faint, stimulus and crawl components are dereferenced without null checks, so
			// they must exist on the same GameObject; the spell caster is optional.
			return isActivated
			&& isAttackable 
			&& !BattleController.Instance.PauseZombieBehavior 
			&& !faintable.InFaint 
			&& !stimulatable.IsStimulated 
			&& !crawl.isCrawling 
				&& (spellCaster == null || !spellCaster.isCastingSpell);
		}
		set { isAttackable = value; }
	}


	protected override void OnDisable()
	{
		base.OnDisable();
		// Clears the charge and target-seen flags so a re-enabled character starts with no charge
		// in progress and no fallback to the ship.
		hasCharged = false;
		isCharging = false;
		hasSetTarget = false;
	}

	protected override void Awake()
	{
		base.Awake();
		damagableTargetsInAttackArea = new Collider[20];
		flipperHittable = gameObject.GetComponent<IFlipperHittable>();
		movable = GetComponent<IMovable>();
		pathMovable = GetComponent<IPathMovable>();
		faintable = GetComponent<IFaintable>();
		stimulatable = GetComponent<IStimulatable>();
		crawl = GetComponent<ICrawl>();
		spellCaster = GetComponent<ISpellCaster>();
	}


	protected override void Update()
	{
		if (!IsAttackable)
		{
			if (isAttacking)
			{
				StopAttack();
			}
			return;
		}

		// An invalid target on an enemy-layer character is replaced by the ship once the stage
		// phase is 2 or higher, or after it has had a target; otherwise the target is cleared.
		// Either way the frame ends, and the new target is checked on the next frame.
		if (!IsTargetAttackable(attackTarget))
		{
			if (CustomMethods.HasLayer(gameObject, GlobalSettings.enemyLayer))
			{
				if (BattleController.Instance.CurrentStage.CurrentPhase >= 2 // auto switching
					|| hasSetTarget) // manual switching
				{
					SetAttackTarget(BattleController.Instance.ShipStim);
					return;
				}
			}
			SetAttackTarget(null);
			return;
		}
		hasSetTarget = true;

		CalculateDistance(attackTarget);

		// Charging takes priority over a plain melee attack, and both are guarded by isAttacking,
		// so only one coroutine runs at a time.
		if (CanCharge())
		{
			StartCoroutine(ChargeCoroutine());
		}
		else if (CanMeleeAttack())
		{
			StartCoroutine(MeleeAttackCoroutine());
		}
		// Refreshes the collider point that the distance is measured to at most once per
		// updateClosetPointInterval, because the lookup depends on the collider.
		if (Time.time - lastUpdateClosetPointTime > updateClosetPointInterval)
		{
			lastUpdateClosetPointTime = Time.time;
			closetPointAroundTarget = GetClosetPositionNearTarget(AttackTarget);
		}
	}

	public bool CanCharge()
	{
		if (isAttacking || isCharging|| (Time.time - lastChargeTime) < 5f) {
			return false;
		}
		// The distance must lie strictly between AttackRange and chargeDistance: with a range of 1
		// and the default of 3.5, a player 2.4 away qualifies.
		if (distanceToTarget < chargeDistance && distanceToTarget > AttackRange
			&& attackTarget.CompareTag(GlobalSettings.tag_player)
			&& Time.time - lastChargeRaycastTime > rayCastInterval)
		{
			lastChargeRaycastTime = Time.time;
			Vector3 dir = (GetClosetPositionNearTarget(attackTarget) - transform.position).normalized;
			// The ray starts half a unit up and runs max(chargeDistance - 0.5, 0.75), which is 3.0
			// by default, against unwalkable layers; the charge is allowed if nothing is hit or
			// the first hit is tagged as a player.
			if (!Physics.Raycast(transform.position + Vector3.up * 0.5f, dir,
				out chargeRaycastHit, Mathf.Max(chargeDistance - 0.5f, 0.75f),
				movable.UnwalkableLayer) )
			{
				return true;
			}
			else
			{
				if (chargeRaycastHit.collider.tag.CompareTo(GlobalSettings.tag_player) == 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Until the charge ends, each frame turns and moves toward the destination at
	/// chargeSpeedMultiplier. Within AttackRange + attackAnimDistanceBeforeReachAttackRange (1.5
	/// with a range of 1), it stamps the cooldown, fires attack animation 1 and clears isCharging,
	/// which ends the wait on the next frame. isAttacking stays true until OnAttackAnimHit or
	/// StopAttack.
	/// </summary>
	protected IEnumerator ChargeCoroutine()
	{
		lastChargeTime = Time.time;
		isAttacking = true;
		isCharging = true;

		ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimPrepareAttack(0, 0));
		movable.SetDestination(AttackTarget.transform);
		var tempPos = transform.position;
		tempPos.y = 0;
		transform.position = tempPos;
		yield return new WaitUntil(() =>
		{
			if (!isCharging || !IsAttackable || !isAttacking)
			{
				return true;
			}

			movable.RotateTo(movable.CurrentDestination);
			var dir = (movable.CurrentDestination - transform.position).normalized;
			movable.Move(dir, chargeSpeedMultiplier);
			if (distanceToTarget <= AttackRange + attackAnimDistanceBeforeReachAttackRange)
			{
				currentDamageMultiplier = 1f;
				lastAttackTime = Time.time;
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAttack(1, AttackInterval));
				isCharging = false;
			}
			return false;
		});
		isCharging = false;
		hasCharged = false;
	}


	public override void StopAttack()
	{
		base.StopAttack();

		// Clearing isCharging ends a running charge coroutine on its next check.
		isCharging = false;
		ExecuteEvents.Execute<IFlipperHittable>(gameObject, null, (x, y) => x.ToggleIgnoreFlipperHit(false));
	}

	public bool CanMeleeAttack()
	{
		if (!isAttacking
			&& !InCoolDown
			&& distanceToTarget <= AttackRange)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Waits until RotateTo reports the character is facing the target, then stamps the cooldown
	/// and fires attack animation 0. If the target is lost or attacking is stopped first, the wait
	/// ends without an attack.
	/// </summary>
	protected virtual IEnumerator MeleeAttackCoroutine()
	{
		isAttacking = true;

		var tempPos = transform.position;
		tempPos.y = 0;
		transform.position = tempPos;
		yield return new WaitUntil(() =>
		{
			if (!IsAttackable || !isAttacking || attackTarget == null)
			{
				return true;
			}
			if (movable.RotateTo(attackTarget.transform.position, 2f))
			{
				currentDamageMultiplier = 1f;
				lastAttackTime = Time.time;
				ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAttack(0, AttackInterval));
				return true;
			}
			return false;
		});
	}

	protected override Vector3 GetClosetPositionNearTarget(GameObject target)
	{
		if (target != null)
		{
			// Measures to the closest point on the target's collider when there is one, and
			// otherwise to its pivot.
			Collider col = target.GetComponent<Collider>();
			if (col != null)
			{
				return CustomPhysics.GetClosetPointOnCollider(col, transform.position);
			}
			else
			{
				return target.transform.position;
			}
		}
		return transform.position;
	}

	protected override bool InCoolDown
	{
		get { return Time.time - lastAttackTime < AttackInterval; }
	}


	public override void OnAttackAnimHit()
	{
		// Clearing isAttacking here is what lets Update start the next attack once the cooldown
		// has passed.
		isAttacking = false;
		int numOfTargetsInRange = CheckAttackableTargetsInAttackArea();
		bool playAudioOnSpecial = false;
		if (numOfTargetsInRange > 0)
		{
			// Every collider in the sphere is damaged, not only the current target.
			for (int i = 0; i < numOfTargetsInRange; i++)
			{
				ApplyDamageToTarget(damagableTargetsInAttackArea[i].gameObject);

				// Turns the layer index into a mask bit, so layer 9 becomes 512, for comparison
				// with specialSFXLayer.
				if (CustomMethods.HasLayer(1 << damagableTargetsInAttackArea[i].gameObject.layer, (int)specialSFXLayer))
				{
					playAudioOnSpecial = true;
				}

			}
		}
		if (m_Audio != null)
		{
			if (playAudioOnSpecial)
			{
				AudioManager.PlayAudio(m_Audio, sfx_melee_attackOnSpecialLayer);
			}
			else
			{
				AudioManager.PlayAudio(m_Audio, sfx_melee_attack);
			}
		}

		if (flipperHittable != null)
		{
			flipperHittable.ToggleIgnoreFlipperHit(false);
		}
	}

	protected virtual void ApplyDamageToTarget(GameObject target)
	{
		// Targets that have a Character go through DamageCalculator with the current multiplier;
		// anything else receives the flat Damage value with Relation.none.
		if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
		{
			Character targetCharac = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
			CalculatedDamageData damageData = DamageCalculator.Calculate(characterRef.GetClassInstance(), targetCharac, currentDamageMultiplier, gameObject, DamageCalculator.Param.None);
			ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x,y)=>x.OnApplyDamage(damageData));
		}
		else
		{
			CalculatedDamageData damageData = new CalculatedDamageData(Mathf.CeilToInt(Damage), Relation.none, false, gameObject);
			ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null,(x,y)=>x.OnApplyDamage(damageData));
		}
	}

	protected virtual int CheckAttackableTargetsInAttackArea()
	{
		// The sphere is centred AttackRange ahead, so a range of 1 and the default radius of 0.3
		// cover 0.7 to 1.3 units in front.
		Vector3 attackAreaCenter = transform.position + transform.forward * AttackRange;

		// The 20-slot buffer caps the number of colliders reported per hit.
		int numOfTargetsInRange = Physics.OverlapSphereNonAlloc(attackAreaCenter, attackAreaRadius, damagableTargetsInAttackArea, attackableLayer);
		return numOfTargetsInRange;
	}

	/// <summary>
	/// The base call has already cached the new target's components, so IsTargetAttackable checks
	/// this target. A valid target gets its closest point and distance computed at once and becomes
	/// the movement destination unless a path is already being followed. A rejected target is
	/// cleared and false is returned.
	/// </summary>
	public override bool SetAttackTarget(GameObject target)
	{
		base.SetAttackTarget(target);
		if (target == null)
		{
			if (hasSetTarget)
			{
				isAttackable = true;
			}
			// A very large distance keeps the range and charge checks false until a new target is
			// set.
			distanceToTarget = 999999f;
			movable.ClearDestination();
			return true;
		}

		if (IsTargetAttackable(target))
		{
			closetPointAroundTarget = GetClosetPositionNearTarget(target);
			CalculateDistance(target);
			if (pathMovable == null || pathMovable.CurrentPath == null)
			{
				movable.SetDestination(target.transform);
			}
			return true;
		}
		attackTarget = null;
		return false;
	}
}

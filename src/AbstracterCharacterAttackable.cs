/*
 * Holds one attack target, its cached damage and space-type components, the distance to it and the
 * attack cooldown, and lets subclasses supply damage, interval, range and the hit response.
 * SetAttackTarget caches the target's IDamagable and IUnitSpaceType, and IsTargetAttackable reads
 * those cached components, so a target must be set before it can be checked. Update drops a target
 * whose GameObject was deactivated and otherwise refreshes the distance to the stored closest
 * point. The charm handlers rebuild the attackable layer mask from the value captured in Awake, so
 * the character hits the other side while charmed and reverts afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class AbstracterCharacterAttackable : MonoBehaviour, IAttackable, IActive, ICharm, IEventSystemHandler, IAttackTarget
{
	public bool drawGizmos;
	public bool isAttackable = true;
	public LayerMask attackableLayer;
	[EnumFlag]
	public UnitSpaceType attackableUnitSpaceType;
	public int damageToPropMultiplier = 1;

	protected IAttributeContainerReference<Character> characterRef;

	/// <summary>
	/// Starting at -20 means a subclass whose AttackInterval is under 20 seconds is out of cooldown
	/// from the first frame, because Time.time - (-20) is at least 20.
	/// </summary>
	protected float lastAttackTime = -20f;
	protected float distanceToTarget = 99f;
	protected GameObject attackTarget = null;
	protected IDamagable targetDamagable = null;
	protected IUnitSpaceType targetUnitSpace = null;
	protected bool isAttacking = false;

	protected AudioSource m_Audio;

	/// <summary>
	/// CalculateDistance measures to this stored point, not to the target's transform, so it has to
	/// be refreshed through GetClosetPositionNearTarget whenever the target changes or moves.
	/// </summary>
	protected Vector3 closetPointAroundTarget;

	protected float currentDamageMultiplier;
	private bool isAttackInterrupt = false;
	/// <summary>
	/// Captured once in Awake so that repeated charm starts and finishes rebuild the mask from the
	/// same base instead of stacking changes.
	/// </summary>
	private LayerMask initAttackLayer;

	protected virtual void OnEnable()
	{
		// A re-enabled character starts out of range instead of reusing a stale distance.
		distanceToTarget = 999f;
	}

	protected virtual void OnDisable()
	{
		isAttacking = false;
	}

	protected bool isActivated = false;
	public virtual void SetActive(bool active)
	{
		isActivated = active;
	}
	public bool IsActivated
	{
		get { return isActivated; }
	}

	protected virtual void Awake()
	{
		initAttackLayer = attackableLayer;

		m_Audio = GetComponent<AudioSource>();
		characterRef = GetComponent<IAttributeContainerReference<Character>>();
	}


	protected virtual void Update()
	{
		if (AttackTarget != null)
		{
			if (!AttackTarget.gameObject.activeSelf)
			{
				SetAttackTarget(null);
				return;
			}
			CalculateDistance(AttackTarget);
		}
	}

	public virtual bool FindPotentialTarget()
	{
		return true;
	}

	/// <summary>
	/// Sets the elapsed time to exactly AttackInterval, and InCoolDown needs it to be strictly
	/// smaller, so an attack is allowed at once: with an interval of 2 at Time.time 10,
	/// lastAttackTime becomes 8 and the elapsed time is 2, which is not below 2.
	/// </summary>
	public void ResetAttackCooldown()
	{
		lastAttackTime = Time.time - AttackInterval;
	}

	/// <summary>
	/// With these defaults, a subclass that overrides nothing deals no damage and stays in cooldown
	/// for 99999 seconds after an attack.
	/// </summary>
	public virtual int Damage { get { return 0; } }
	protected virtual float AttackInterval { get { return 99999f; } }
	public virtual float AttackRange { get { return 9999f; } }
	protected virtual bool InCoolDown
	{
		get
		{
			float elapsedTime = Time.time - lastAttackTime;
			return (elapsedTime < AttackInterval);
		}
	}

	protected float DistanceToTarget
	{
		get { return distanceToTarget; }
	}


	/// <summary>
	/// Only the null and active checks look at the argument; the damage and space-type checks read
	/// the components cached by the last SetAttackTarget call.
	/// </summary>
	protected virtual bool IsTargetAttackable(GameObject target)
	{
		if (target == null || !target.activeSelf){
			return false;
		}

		if (targetDamagable == null || !targetDamagable.IsDamagable
			// can't attack target that can't be damaged by zombie
			|| (CustomMethods.HasLayer(this.gameObject, GlobalSettings.enemyLayer)
				&& !targetDamagable.IsDamagableToZombie))
		{
			return false;
		}

		// can't attack target whose unit space type isn't attackable
		if (targetUnitSpace != null && ((targetUnitSpace.GetUnitSpaceType & attackableUnitSpaceType) <= 0))
		{
			return false;
		}
		// Reached when the target has no IUnitSpaceType or shares at least one flag bit with
		// attackableUnitSpaceType; if that mask is zero, every target that carries the component
		// is rejected.
		return true;
	}

	protected virtual void CalculateDistance(GameObject target)
	{
		if (target != null)
		{
			distanceToTarget = Vector3.Distance(transform.position, closetPointAroundTarget);
		}
	}

	/// <summary>
	/// The base returns the target's pivot; subclasses return a nearer point so the distance
	/// reflects the target's size.
	/// </summary>
	protected virtual Vector3 GetClosetPositionNearTarget(GameObject target)
	{
		if (target != null)
		{
			return target.transform.position;
		}
		return transform.position;
	}



	public virtual void OnAttackAnimHit()
	{

	}

	public GameObject AttackTarget
	{
		get
		{
			// Unity's overloaded equality treats a destroyed object as null, so a destroyed target
			// is reported as null here.
			if (attackTarget != null)
			{
				return attackTarget;
			}
			return null;
		}
	}
	public LayerMask AttackableLayer
	{
		get { return attackableLayer; }
	}

	public virtual bool IsAttacking
	{
		get { return isAttacking; }
		set { isAttacking = value; }
	}
	public virtual bool IsAttackable { get { return isAttackable; } set { isAttackable = value; } }

	/// <summary>
	/// The range check is inclusive: a distance equal to AttackRange counts as within range.
	/// </summary>
	public virtual bool IsTargetWithinAttackRange { get { return distanceToTarget <= AttackRange; } }

	public virtual void StopAttack()
	{
		isAttacking = false;
	}

	public virtual bool SetAttackTarget(GameObject target)
	{
		attackTarget = target;
		if (target != null)
		{
			targetDamagable = target.GetComponent<IDamagable>();
			targetUnitSpace = target.GetComponent<IUnitSpaceType>();
		}
		else
		{
			targetDamagable = null;
			targetUnitSpace = null;
		}
		return true;
	}


	/// <summary>
	/// Starts from the original mask, adds the enemy layer and removes the character layer, so the
	/// charmed character strikes its own side. The cooldown reset lets it attack at once, and
	/// clearing the target forces a new choice.
	/// </summary>
	void ICharm.OnCharmStart()
	{
		attackableLayer = initAttackLayer;
		attackableLayer = attackableLayer | GlobalSettings.enemyLayer;
		attackableLayer = attackableLayer & ~GlobalSettings.characterLayer;
		isAttackable = true;
		ResetAttackCooldown();
		SetAttackTarget(null);
	}


	void ICharm.OnCharmFinished()
	{
		attackableLayer = initAttackLayer;
		SetAttackTarget(null);
	}
}

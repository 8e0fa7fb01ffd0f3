/*
 * Moves a pooled projectile and applies its hit. MoveTo starts a flight from the current position
 * to a destination, along a straight line or a quadratic Bezier arc, with the flight time derived
 * from distance and speed. Update advances the flight each frame. Arrival, or a trigger contact,
 * calls OnHitTarget, which sends hit recovery, an optional battle effect and damage through
 * ExecuteEvents, spawns the hit effect, and returns the object to the pool once its hits are used
 * up. An owner must be set before flight, because every hit reads the owner's data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GenericAmmo : MonoBehaviour, IAmmo, IEvolvable, IActive, IHasOwner<Character>, IAttackTarget, IDeath, IOnAppyDamage, IEventSystemHandler
{
    /// <summary>
    /// Layers whose objects are hit on contact in keepDirection and bezier modes; straight mode
    /// ignores this mask and reacts only to attackTarget.
    /// </summary>
    public LayerMask damagableLayer;
    /// <summary>
    /// Number of hits before the ammo returns to the pool; SetActive copies it into curHitAmount.
    /// </summary>
    public int maxHitAmount = 1;
    public float maxFlyDuration = 3.0f;
    public float minFlyDuration = 0.3f;
    public DamageCalculator.Param damageParam;
    public GameObject hitFX;
    public bool isBlockable;
    public AmmoMode mode;
    public bool rotateTowardsVelocity;
    /// <summary>
    /// When set, flight uses unscaled delta time, so the projectile keeps moving while the time
    /// scale is slowed or zero.
    /// </summary>
    public bool realTimeScale;

    //Hit recovery
    [Header("Hit Recovery")]
    public float hitTime = 1.0f;
    public HitDegree hitDegree = HitDegree.mid;
    //Battle effect
    [Header("Append Battle Effect")]
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;

    protected int curHitAmount = 0;
    protected Vector3 startPosition;
    protected Vector3 destination;
    protected Vector3 midPosition;
    protected Character owner;
    protected float damageMultiplier = 1.0f;
    protected GameObject curHitFx;
    protected bool isActive;
    protected float timer;
    protected float duration = 1.0f;
    protected Vector3 prevPosition;
    protected GameObject attackTarget;

    public int maxTier = 2;
    protected int currentTier;


    /// <summary>
    /// Write-only; SetActive and OnDeath reset it to 1, and MoveTo calls SetActive, so a multiplier
    /// only counts if it is set after MoveTo.
    /// </summary>
    public float DamageMultiplier
    {
        set { this.damageMultiplier = value; }
    }

    protected virtual void Awake()
    {
        this.curHitFx = this.hitFX;
        prevPosition = this.transform.position;
    }

    void Update()
    {
        if (!isActive) return;
        // An owner that is gone or inactive ends the flight at once, since damage is calculated
        // from the owner.
        if (owner == null || owner.MyGameObject == null || !owner.MyGameObject.activeInHierarchy)
        {
            this.OnDeath(); return;
        }
        else if (timer <= 0)
        {
            // Zeroing the hit count makes the decrement in OnHitTarget end at or below zero, so
            // reaching the destination always pools the projectile after this hit.
            curHitAmount = 0;
            this.transform.position = destination;
            OnHitTarget(attackTarget);
            return;
        }
        else
        {
            if (rotateTowardsVelocity) prevPosition = transform.position;
            // Progress runs from 0 at launch to 1 at arrival; with duration 2 and timer 0.5 it is
            // 0.75. Bezier mode uses midPosition as the control point.
            if (mode == AmmoMode.bezier) this.transform.position = BezierCurve.GetPoint(startPosition, midPosition, destination, 1 - timer / duration);
            else this.transform.position = Vector3.Lerp(startPosition, destination, 1 - timer / (duration));

            if (rotateTowardsVelocity) transform.rotation = Quaternion.LookRotation(transform.position - prevPosition, Vector3.up);
            timer = timer - (!realTimeScale?Time.deltaTime:Time.unscaledDeltaTime);
        }
    }

    public virtual void SetActive(bool active)
    {
        this.isActive = active;
		this.curHitAmount = this.maxHitAmount;
		this.damageMultiplier = 1.0f;
    }

    public bool IsActivated
    {
        get { return isActive; }
    }
    public void SetAmmoMode(AmmoMode _mode)
    {
        this.mode = _mode;
    }
    public void SetOwner(Character _owner)
    {
        this.owner = _owner;
    }
    public Character GetOwner()
    {
        return this.owner;
    }
    public GameObject AttackTarget
    {
        get { return attackTarget; }
    }
    public bool SetAttackTarget(GameObject _target)
    {
        this.attackTarget = _target;
        return true;
    }
    public virtual void MoveTo(Vector3 _destination, float _speed, float height = 10)
    {
        this.SetActive(true);
        this.destination = _destination;
        this.startPosition = this.transform.position;

        // The arc's control point sits above the midpoint by height; with height 0 the Bezier path
        // is a straight line.
        this.midPosition = (startPosition + destination) / 2;
        this.midPosition.y += height;

        // Flight time is distance over speed, clamped: 20 units at speed 10 gives 2 s, while 50
        // units gives 5 s, which is clamped to 3. A speed of 0 gives infinity and therefore the
        // maximum.
        this.duration = Mathf.Clamp((destination - startPosition).magnitude / _speed, this.minFlyDuration, this.maxFlyDuration);
        this.timer = duration;
    }

    public virtual void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // Any positive damage removes the projectile, so ammo that receives damage through
        // IOnAppyDamage goes back to the pool.
        if (damageData.damage > 0) this.OnDeath();
    }
    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
        // The isActive guard keeps a second call from pooling the object twice.
        if (this.isActive)
        {
            this.isActive = false;
            SetAttackTarget(null);
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
        }
        this.damageMultiplier = 1.0f;
    }
    public void OnDisappear()
    {
    }
    protected virtual void SpawnHitFx(Vector3 position)
    {
        if (this.curHitFx != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(curHitFx, position);
    }
    public virtual void OnHitTarget(GameObject target)
    {

        if (target == null || !target.activeSelf ||owner == null)
        {
            OnDeath(); return;
        }
        // Messages go through ExecuteEvents, so a target without the matching handler is skipped
        // rather than raising an error.
        if(hitTime > 0) ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(hitTime, hitDegree));

        if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            if(additionalEffect != BattleEffectName.none)
            {
                var efx = Singleton<BattleEffectPool>.Instance.Get(this.additionalEffect, this.effectParam, this.owner);
                if (efx != null)
                {
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(efx));
                }
            }
        }

        // A target backed by a Character gets calculated damage; any other target gets the current
        // value of the owner's attack as flat damage.
        if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target) && owner != null)
        {
            var _character = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            var damageData = DamageCalculator.Calculate(owner, _character, damageMultiplier, owner.MyGameObject, this.damageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData));
        }
        else
        {
            var damageData = new CalculatedDamageData(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue, Relation.none, false, owner == null ? this.gameObject : owner.MyGameObject);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData));
        }
        SpawnHitFx(transform.position);

        this.curHitAmount--;
        if (this.curHitAmount <= 0) this.OnDeath();
    }
    protected virtual void OnTriggerEnter(Collider other)
    {
        if (this.isActive)
        {
            // Straight mode reacts only to its assigned target, while the other two modes hit
            // whatever is on damagableLayer.
            if (other.gameObject == this.attackTarget && mode == AmmoMode.straight)
            {
                this.OnHitTarget(this.attackTarget);
                return;
            }
            else if(mode == AmmoMode.keepDirection || mode == AmmoMode.bezier)
            {
                if (CustomMethods.HasLayer(other.gameObject, this.damagableLayer.value))
                    this.OnHitTarget(other.gameObject);
            }
            // Blockable ammo is removed when it touches the ball layer.
            if (this.isBlockable && CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.ballLayer))
                this.OnDeath();
        }
    }

    public virtual void SetTier(int _tier)
    {
        // Tier is clamped to the range 0 to MaxTier, so SetTier(5) with maxTier 2 stores 2.
        this.currentTier = Mathf.Clamp(_tier, 0, MaxTier);
    }
    public int Tier
    {
        get { return this.currentTier; }
    }
    public int MaxTier
    {
        get { return this.maxTier; }
        set { this.maxTier = value; }
    }
}

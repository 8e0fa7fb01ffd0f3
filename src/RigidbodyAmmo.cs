/*
 * Drives a physics projectile that is pushed by forces every physics step instead of being moved
 * along a path. It flies toward its destination while homing, or otherwise keeps the horizontal
 * direction it had when enabled. It hits when it comes within hitTargetDistance of the destination
 * or collides with the target, and it is forced to die when its lifetime ends. OnDeath runs only
 * once per activation: it can release submunitions and then returns the object to the shared pool.
 * OnDisable resets the physics state so the pooled object can be reused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Kingdom;

public class RigidbodyAmmo : GenericAmmo, ISubTriggerOwner
{
    public LayerMask blockableLayer;

    [Header("Rigidbody Ammo")]
    public float hitTargetDistance = 0.5f;
    public float additioanlHeightToGround = 0.5f;
    public float maxExistTime = 10f;
    protected Rigidbody m_Rigidbody;
    protected Collider m_Collider;
    protected bool onGround = false;
    protected Vector3 initVelocity;
    protected Vector3 vecToDestination;
    protected float speed;

    public GameObject submunitionPrefab;
    public int submunitionCount = 0;
    [Header("Submunitions")]
    public float submunitionForce = 150f;
    [HideInInspector]
    public bool spawnSubmunitionsOnDeath = false;

    protected override void Awake()
    {
        base.Awake();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Collider = GetComponent<Collider>();
    }

    protected virtual void OnEnable()
    {
        m_Collider.enabled = true;
        // Only the horizontal heading of the launch velocity is kept. For example, a velocity of
        // (3, 5, 4) becomes (0.6, 0, 0.8).
        initVelocity = m_Rigidbody.velocity;
        initVelocity.y = 0;
        initVelocity = initVelocity.normalized;
        timer = maxExistTime;
        isActive = true;
    }

    protected virtual void OnDisable()
    {
        onGround = false;
        m_Rigidbody.useGravity = true;
        m_Rigidbody.velocity = Vector3.zero;
        spawnSubmunitionsOnDeath = false;
        attackTarget = null;
    }

    void Update()
    {
        // Counts the lifetime down. Once it goes below zero OnDeath is called every frame, but the
        // isActive guard means only the first call does anything.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            OnDeath();
        }
    }

    protected virtual void FixedUpdate()
    {
        if (m_Rigidbody != null)
        {
            vecToDestination = destination - transform.position;
            // Squared distances avoid a square root. With the default of 0.5 a hit happens within
            // 0.25 squared units.
            if (vecToDestination.sqrMagnitude <= hitTargetDistance * hitTargetDistance)
            {
                OnHitTarget(attackTarget);
            }
            if (mode == AmmoMode.Homeing)
            {
                // The vector is normalised before y is zeroed, so any height difference weakens
                // the push. For example, (0, 3, 4) becomes (0, 0.6, 0.8) and then (0, 0, 0.8).
                vecToDestination = Vector3.Normalize(vecToDestination);
                vecToDestination.y = 0;
                m_Rigidbody.AddForce(vecToDestination * speed * Time.deltaTime, ForceMode.Acceleration);
            }
            else
            {
                m_Rigidbody.AddForce(initVelocity * speed * Time.deltaTime, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// Sets the destination and start position, resets the lifetime and activates the ammo.
    /// </summary>
    public override void MoveTo(Vector3 _destination, float _speed, float height = 10)
    {
        SetActive(true);
        destination = _destination;
        speed = _speed;
        startPosition = transform.position;
        timer = maxExistTime;
    }

    public override void OnDeath(int deadWay = 0, bool random = true)
    {
        if (isActive)
        {
            isActive = false;
            m_Collider.enabled = false;
            SpawnHitFx(transform.position);
            if (spawnSubmunitionsOnDeath)
            {
                // A random offset with x and z in ±0.5 and y in 1 to 5, once normalised, sends
                // each submunition mostly upward with a small random spread. Every submunition
                // gets the same submunitionForce impulse.
                for (int i = 0; i < submunitionCount; i++)
                {
                    GameObject fly = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(submunitionPrefab, transform.position + Vector3.up * 2f, transform.rotation);
                    Vector3 offSet = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(1f, 5f), Random.Range(-0.5f, 0.5f));
                    offSet.Normalize();
                    fly.GetComponent<Rigidbody>().AddForce(offSet * submunitionForce, ForceMode.Impulse);
                }
            }
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }

    //when hit a group of colliders (root, sub collider), this function is only
    //called once for any collider in the group, and the parameter collider is 
    //the collider that is closest to the ammo itself

    protected virtual void OnCollisionEnter(Collision other)
    {
        if (isBlockable)
        {
            // Shifting by the layer number builds this object's layer bit so it can be tested
            // against the blockable mask.
            if ((1 << other.gameObject.layer).HasLayer((int)blockableLayer))
            {
                OnDeath();
            }
        }
        if (other.gameObject.HasLayer(GlobalSettings.groundLayer))
        {
            onGround = true;
            Vector3 pos = transform.position;
            // This sets the world height, not a height relative to the ground. For example, a
            // scale y of 1 and an extra height of 0.5 put the centre at y = 1.
            pos.y = transform.localScale.y / 2 + additioanlHeightToGround;
            transform.position = pos;
        }
        if (other.gameObject == attackTarget)
        {
            OnHitTarget(attackTarget);
        }       
    }

    /// <summary>
    /// Sub-trigger colliders can only block the ammo. Unlike a direct collision, they never count
    /// as hitting the target.
    /// </summary>
    public virtual void OnSubTriggerEnter(Collider other)
    {
        if (isBlockable)
        {
            if ((1 << other.gameObject.layer).HasLayer((int)blockableLayer))
            {
                OnDeath();
            }
        }
    }

    public virtual void OnSubTriggerExit(Collider other)
    {

    }
}

/*
 * A physics-driven exploding projectile: it explodes when it collides with or sub-triggers on a
 * blockable layer, and on the ground layer it is held at a fixed height. The explosion runs once
 * per activation, disables the collider, and damages, stuns and affects colliders in a scaled
 * radius like the path-following version. It can also place up to amount obstacle objects at
 * random ground points whose line from the blast is not blocked. Any IceWall among them gets a
 * delayed death. Finally the projectile returns to the object pool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExplosiveRigidbodyAmmo : RigidbodyAmmo, IElemental
{
    public ExplosionParameter explosionData;

    public ElementType element;

    protected override void Awake()
    {
        base.Awake();
        colliderInRange = new Collider[30];

        defaultDamageData = new CalculatedDamageData(0, Relation.none, false, gameObject);
    }

    protected override void OnEnable()
    {
        // The base OnEnable runs first. Then the flat damage is refreshed from the owner's
        // attack or damageParam.baseDamage on each reuse from the pool.
        base.OnEnable();

        if (owner != null)
        {
            defaultDamageData.damage = (int)owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue;
        }
        else
        {
            defaultDamageData.damage = (int)damageParam.baseDamage;
        }
    }

    private Collider[] colliderInRange;
    private CalculatedDamageData defaultDamageData;

    [Header("Additional Effects")]
    public bool createObjectsOnExplosion;
    public LayerMask objectCreationBlockers;
    public GameObject objectPrefab;
    public float radius;
    public int amount;
    public float miscellaneousData;

    public AudioClip impactAudio;
    public override void OnDeath(int deadWay = 0, bool random = true)
    {
        if (isActive)
        {
            isActive = false;
            // The collider is disabled before anything else so the spent projectile no longer
            // collides.
            m_Collider.enabled = false;

            SpawnHitFx(transform.position);

            // Only the first 30 colliders found are processed, and the radius uses the same
            // battle-wide multiplier.
            int iter = Physics.OverlapSphereNonAlloc(transform.position, explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier, colliderInRange, damagableLayer);
            for (int i = 0; i < iter; i++)
            {
                Collider collider = colliderInRange[i];
                if (explosionData.disableTarget)
                {
                    ExecuteEvents.Execute<IFaintable>(collider.gameObject, null, (x, y) => x.FallDown(explosionData.disableTime, false, true, FallDownAnimWay.random));
                }

                if (ExecuteEvents.CanHandleEvent<IEffectable>(collider.gameObject))
                {
                    if (additionalEffect != BattleEffectName.None)
                    {
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, owner);
                        if (effect != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(collider.gameObject, null, (x, y) => x.Add(effect));
                        }
                    }
                }

                if (ExecuteEvents.CanHandleEvent<IGroundSurface>(collider.gameObject))
                {
                    ExecuteEvents.Execute<IGroundSurface>(collider.gameObject, null, (x, y) => x.OnAffectedByExplosion(gameObject));
                }

                // Bombs take flat damage, characters get a per-target calculation when an owner
                // exists, and everything else takes flat damage.
                if (ExecuteEvents.CanHandleEvent<IBomb>(collider.gameObject))
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(collider.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData));
                }
                else if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(collider.gameObject) && owner != null)
                {
                    Character target = collider.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                    var calculatedDamageData = DamageCalculator.Calculate(owner, target, 1, gameObject, damageParam);

                    ExecuteEvents.Execute<IOnAppyDamage>(collider.gameObject, null,
                        (x, y) => x.OnApplyDamage(calculatedDamageData));
                }
                else
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(collider.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData));
                }

            }

            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, impactAudio);

            if (createObjectsOnExplosion && objectPrefab != null)
            {
                // Each object draws its own candidate point on the ground plane within ±radius on x
                // and z of the blast. It is re-rolled only
                // while the ray toward it is blocked.
                Vector3 location;
                int blockIndex = 0, checkCount = 5;
                for (int i = 0; i < amount; i++)
                {
                    blockIndex = 0;
                    location = new Vector3(transform.position.x + Random.Range(-radius, radius), 0, transform.position.z + Random.Range(-radius, radius));
                    // Each object allows up to five re-rolls. The ray starts at the blast, points
                    // at the candidate and reaches radius units, so a blocker farther away than
                    // that does not count.
                    while (Physics.Raycast(transform.position, location - transform.position, radius, objectCreationBlockers) && (blockIndex < checkCount))
                    {
                        location = new Vector3(transform.position.x + Random.Range(-radius, radius), 0, transform.position.z + Random.Range(-radius, radius));
                        blockIndex++;
                    }

                    // If the candidate is still blocked after the retries, that object is skipped,
                    // so fewer than amount objects may appear.
                    if (!Physics.Raycast(transform.position, location - transform.position, radius, objectCreationBlockers))
                    {
                        GameObject iceWallInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(objectPrefab, location);
                        if (iceWallInstance.GetComponent<IceWall>() != null)
                        {
                            // miscellaneousData is passed to IceWall.DelayedDeath; prefabs without
                            // IceWall get nothing extra.
                            iceWallInstance.GetComponent<IceWall>().DelayedDeath(miscellaneousData);
                        }
                    }
                }
            }

            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }

    public override void OnSubTriggerEnter(Collider other)
    {
        // The hit object's layer is turned into a one-bit mask before it is compared with
        // blockableLayer. A hit on the ball layer first asks this projectile to drop its item, and
        // then it explodes.
        if (isBlockable && CustomMethods.HasLayer(1 << other.gameObject.layer, blockableLayer.value))
        {
            if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer))
            {
                ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
            }
            OnDeath();
        }
    }

    protected override void OnCollisionEnter(Collision other)
    {
        if (isBlockable && CustomMethods.HasLayer(1 << other.gameObject.layer, blockableLayer.value))
        {
            if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer))
            {
                ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
            }
            OnDeath();
        }

        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.groundLayer))
        {
            onGround = true;
            Vector3 pos = transform.position;
            // Places the centre at half the local y scale plus additioanlHeightToGround, so scale
            // y 1 with extra 0.2 gives y 0.7.
            pos.y = transform.localScale.y / 2 + additioanlHeightToGround;
            transform.position = pos;
        }
    }

    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
    }
}

/*
 * Moves a projectile along a straight or Bezier path and explodes it on arrival. The explosion is
 * guarded by isActive, so it happens at most once per activation. It stuns, applies a pooled
 * battle effect, notifies ground surfaces and damages every damageable collider in a scaled
 * radius. It then plays an impact sound, optionally scatters submunitions that fly to random
 * ground points, and returns the projectile to the object pool. OnEnable rearms it each time the
 * pool reuses it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExplosiveAmmo : GenericAmmo, IElemental
{
    [Header("Explosive Ammo")]
    public float maxExistTime = 10;
    public ExplosionParameter explosionData;

    public ElementType element;

    protected override void Awake()
    {
        base.Awake();
        // Holds at most 30 hits per explosion; colliders beyond that within the radius are not
        // processed.
        colliderInRange = new Collider[30];

        // Flat damage used for bombs, for non-character targets and when there is no owner.
        // OnEnable refreshes its amount from the owner's attack or from
        // damageParam.baseDamage.
        defaultDamageData = new CalculatedDamageData(0, Relation.none, false, gameObject);
    }

    private void OnEnable()
    {
        timer = maxExistTime;
        isActive = true;

        if (owner != null)
        {
            defaultDamageData.damage = (int)owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue;
        }
        else
        {
            defaultDamageData.damage = (int)damageParam.baseDamage;
        }
    }

    private void Update()
    {
        if (!isActive)
        {
            return;
        }

        // When the timer runs out, the projectile snaps to its destination and explodes there
        // through OnHitTarget.
        if (timer <= 0)
        {
            curHitAmount = 0;
            transform.position = destination;
            OnHitTarget(attackTarget);
            return;
        }

        //fly
        if (mode == AmmoMode.bezier)
        {
            // Progress is 1 - timer / duration, so with duration 2 and timer 0.5 the projectile is
            // 0.75 of the way along the path.
            transform.position = BezierCurve.GetPoint(startPosition, midPosition, destination, 1 - timer / duration);
        }
        else
        {
            transform.position = Vector3.Lerp(startPosition, destination, 1 - timer / duration);
        }
        timer -= Time.deltaTime;
    }

    private Collider[] colliderInRange;
    private CalculatedDamageData defaultDamageData;
    public override void OnHitTarget(GameObject target)
    {
        OnDeath();
    }

    [Header("Additional Effects")]
    public AudioClip impactAudio;
    public override void OnDeath(int deadWay = 0, bool random = true)
    {
        if (isActive)
        {
            isActive = false;

            SpawnHitFx(transform.position);

            // The radius is scaled by the battle-wide multiplier, so 4 × 1.5 gives 6.
            int iter = Physics.OverlapSphereNonAlloc(transform.position, explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier, colliderInRange, damagableLayer);
            for (int i = 0; i < iter; i++)
            {
                Collider collider = colliderInRange[i];

                if (explosionData.disableTarget)
                {
                    ExecuteEvents.Execute<IFaintable>(collider.gameObject, null,
                        (x, y) => x.FallDown(explosionData.disableTime, false, true, FallDownAnimWay.random));
                }

                if (ExecuteEvents.CanHandleEvent<IEffectable>(collider.gameObject))
                {
                    if (additionalEffect != BattleEffectName.None)
                    {
                        // A separate effect is fetched from the pool for each target, and a null
                        // result skips that target.
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, owner);
                        if (effect != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(collider.gameObject, null,
                                    (x, y) => x.Add(effect));
                        }
                    }
                }

                if (ExecuteEvents.CanHandleEvent<IGroundSurface>(collider.gameObject))
                {
                    ExecuteEvents.Execute<IGroundSurface>(collider.gameObject, null,
                            (x, y) => x.OnAffectedByExplosion(gameObject));
                }

                // Bombs always receive the flat damage. Characters get a per-target calculation
                // only when an owner exists, and everything else falls back to the flat damage.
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

            if (spawnSubmunitionsOnDeath)
            {
                for (int i = 0; i < submunitionCount; i++)
                {
                    GameObject submunition = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(submunitionPrefab, transform.position + Vector3.up * 2, transform.rotation);
                    // Offsets are drawn in a square of ±1 on x and z, then scaled. With offset
                    // (0.5,0,-1) and submunitionDistance 3 the landing point is 1.5 along x and -3
                    // along z from the blast, with y forced to 0. This local destination hides the
                    // field used by Update.
                    Vector3 relativePosition = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
                    Vector3 destination = transform.position + relativePosition * submunitionDistance;
                    destination.y = 0;
                    submunition.GetComponent<IAmmo>().MoveTo(destination, submunitionFlySpeed, submunitionFlyHeight);
                }
            }

            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }

    [HideInInspector]
    public bool spawnSubmunitionsOnDeath;

    public GameObject submunitionPrefab;
    public int submunitionCount;
    [Header("Submunitions")]
    public float submunitionDistance = 3;
    public float submunitionFlySpeed = 1;
    public float submunitionFlyHeight = 3;

    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
    }
}

/*
 * A fire meteor explodes at its position and spawns an explosion effect. It gathers colliders
 * within its radius, which is scaled by the battle controller's multiplier, and handles each one
 * by kind. Ground surfaces are only notified. Enemies take damage and may be knocked around
 * physically, and prop- or zombie-tagged objects take damage when they allow it. Every non-ground
 * target that accepts effects is also burned. After each explosion the OnMeteorExploded event
 * fires. The meteor then either bounces toward a random living zombie and explodes again for less
 * damage, or destroys itself. The owner set through SetOwner is passed into damage calculation and
 * burn effects.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System;

public class Meteor : MonoBehaviour, IBomb, IElemental, IHasOwner<Character>
{
    public GameObject explosion_prefab;
    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicsData;
    public DamageCalculator.Param damageParam;

    public BattleEffect.BasicParam burnEffectParam;

    public static event Action<Meteor> OnMeteorExploded;

    [Header("Bounce")]
    public int maxBounceAmount = 0;
    public float bounceDuration = 1f;
    public float bounceDistance = 2f;
    public float bounceHeight = 10f;
    public float minBounceHeight = 5f;
    public float bounceDamp = 0.5f;
    Vector3 bounceDirection;
    int bounceCount;

    /// <summary>
    /// Shared by all meteors. Starting at 5, the first explosion shakes the camera and resets the
    /// count to 0. The next five explosions count up to 5, so the seventh shakes again, giving one
    /// shake every six explosions. Explosions without a prefab don't count.
    /// </summary>
    public static int cameraShakeCount = 5;

    Character owner;
    ParticleSystem particle_meteor;
    /// <summary>
    /// Holds up to 20 colliders. Any more within the radius are ignored by the overlap query.
    /// </summary>
    Collider[] effectedObjectHeap;
    bool isActive = false;

    public bool useObjectPool = true;

    CalculatedDamageData damageData;

    [Header("SFX")]
    public AudioClip sfx_meteor;
    public float playAudioRate = 0.2f;

    private void Awake()
    {
        particle_meteor = GetComponent<ParticleSystem>();
        effectedObjectHeap = new Collider[20];
    }

    private void OnEnable()
    {
        explosionPhysicsData.applyPhsics = false;
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        SetActive(false);
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Particles and sound start only when activating and only if the particle object is active in
    /// the hierarchy.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;
        if (isActive && particle_meteor != null && particle_meteor.gameObject.activeInHierarchy)
        {
            particle_meteor.Play();
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_meteor, false);
        }
    }

    public bool IsActivated { get { return isActive; } }

    /// <summary>
    /// num is the count written into effectedObjectHeap by the overlap query. Ground surfaces take
    /// an exclusive path and receive neither damage nor burn.
    /// </summary>
    private void ExecuteExplosionToAllEffectedObjects(int num)
    {
        for (int i = 0; i < num; i++)
        {
            Collider collider = effectedObjectHeap[i];
            if (collider != null)
            {
                GameObject targetObj = collider.gameObject;

                if ((1 << collider.gameObject.layer & GlobalSettings.groundSurfaceLayer) > 0)
                {
                    ExecuteEvents.Execute<IGroundSurface>(targetObj, null,
                                                (x, y) => x.OnAffectedByExplosion(gameObject));
                }
                else
                {

                    if (CustomMethods.HasLayer(targetObj, GlobalSettings.enemyLayer))
                    {
                        ZombieLogic zombieLogic = targetObj.GetComponent<ZombieLogic>();
                        if (zombieLogic != null)
                        {
                            // Damage is calculated against the zombie's own instance and scaled by
                            // BounceDamageMultiplier, so later bounces hit softer.
                            damageData = DamageCalculator.Calculate(owner, zombieLogic.ZombieInstance, BounceDamageMultiplier, gameObject, damageParam);
                            // Physical knockback is considered only when this hit is lethal. It is
                            // then dropped again if the target can't faint or can't take physical
                            // effects.
                            bool applyPhysic = (damageData.damage >= targetObj.GetComponent<IHealth>().CurrentHP);
                            IFaintable faintable = targetObj.GetComponent<IFaintable>();
                            if(faintable == null || !faintable.CanAffectPhysicalEffect)
                            {
                                applyPhysic = false;
                            }

                            ExecuteEvents.Execute<IOnAppyDamage>(targetObj, null,
                                            (x, y) => x.OnApplyDamage(damageData, true));
                            ExecutePhysicImpactToEffectedObject(targetObj, faintable, applyPhysic);

                        }else
                        {
                            damageData = DamageCalculator.Calculate(owner, null,
                                BounceDamageMultiplier, gameObject, damageParam);
                            ExecuteEvents.Execute<IOnAppyDamage>(targetObj, null,
                                (x, y) => x.OnApplyDamage(damageData, true));
                        }
                    }
                    else if (targetObj.CompareTag(GlobalSettings.tag_prop) || targetObj.CompareTag(GlobalSettings.tag_zombie))
                    {
                        damageData = DamageCalculator.Calculate(owner, null, BounceDamageMultiplier, gameObject, damageParam);
                        DamagableLogic damagableLogic = targetObj.GetComponent<DamagableLogic>();
                        if (damagableLogic != null && damagableLogic.canBeDamagedByBall)
                        {
                            ExecuteEvents.Execute<IOnAppyDamage>(targetObj, null,
                                        (x, y) => x.OnApplyDamage(damageData, true));
                        }
                    }

                    //effect application
                    if (ExecuteEvents.CanHandleEvent<IEffectable>(targetObj))
                    {
                        BattleEffect burnEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffectParam, owner);
                        if (burnEffect != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(targetObj, null,
                                                (x, y) => x.Add(burnEffect, false));

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless explosionData both disables targets and has a positive disable time.
    /// Lethal hits blow the target into the air. Non-lethal ones make it fall down for the disable
    /// time.
    /// </summary>
    private void ExecutePhysicImpactToEffectedObject(GameObject target, IFaintable faintable, bool applyPhysic = false)
    {
        if (!explosionData.disableTarget || explosionData.disableTime <= 0f)
        {
            return;
        }
        if (faintable != null)
        {
            if (applyPhysic)
            {
                bool enableCollider = true;

                bool goDown = faintable.BlowIntoAir(explosionData.disableTime, enableCollider);
                if (goDown)
                {

                    // The force radius stacks the explosion radius, the battle multiplier and the
                    // impact multiplier. ForceMode.Acceleration ignores the rigidbody's mass.
                    target.GetComponent<Rigidbody>().AddExplosionForce(explosionPhysicsData.explosionForce, transform.position,
                                                explosionData.radius * BattleController.Instance.additionalExplosionRadiusMultiplier * explosionPhysicsData.explosionImpactRadiusMulitplier,
                                                explosionPhysicsData.explosionUpModifier,
                                                ForceMode.Acceleration);
                }
            }
            else
            {
                faintable.FallDown(explosionData.disableTime, false, true);
            }
        }
    }

    /// <summary>
    /// Clearing delegateOnFallOnGround makes this run once per fall. A target that is already dead
    /// is then told to disappear.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        CharacterPhysics cp = go.GetComponent<CharacterPhysics>();
        if (cp != null)
        {
            cp.ConstraintRigidbody();
            cp.delegateOnFallOnGround = null;

            IHealth health = go.GetComponent<IHealth>();
            if (health.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
            }
        }
    }


    /// <summary>
    /// Halves the damage per bounce count: 1 before any bounce, then 0.5, 0.25 and 1/6 for counts
    /// 1, 2 and 3.
    /// </summary>
    private float BounceDamageMultiplier
    {
        get
        {
            if (bounceCount == 0)
            {
                return 1f;
            }
            return 1f / (2 * Mathf.Max(1, bounceCount));
        }
    }

    /// <summary>
    /// The direction is picked only on the first bounce: toward a random living zombie, flattened
    /// to the ground plane, or Vector3.right if none is found. Later bounces keep going the same
    /// way.
    /// </summary>
    IEnumerator Bounce()
    {
        if (bounceCount == 0)
        {
            bounceDirection = Vector3.right;
            GameObject tartgetZombie = CustomMethods.GetRandomItemFromList(BattleController.Instance.CurrentStage.alivedZombies);
            if (tartgetZombie != null)
            {
                bounceDirection = tartgetZombie.transform.position - transform.position;
                bounceDirection.y = 0;
                bounceDirection.Normalize();
            }
        }
        // Incremented before the next explosion, so the landing explosion already uses the reduced
        // damage multiplier.
        bounceCount++;

        yield return null;

        // For example, bounceHeight 10 and damp 0.5 give 5 on the first bounce. The second would
        // be 2.5 but is raised to minBounceHeight 5.
        float height = Mathf.Max(minBounceHeight, bounceHeight * Mathf.Pow(bounceDamp, bounceCount));
        MoveToAnimation moveToAnim = GetComponent<MoveToAnimation>();
        moveToAnim.Reset();
        Vector3 startPos = transform.position;
        Vector3 endPos = startPos + bounceDirection * bounceDistance;
        endPos.y = 0;
        // The landing point is forced to y = 0. The arc's completion callback calls Explode, which
        // may start another bounce.
        moveToAnim.MoveToAlongCurve(endPos, height, Vector3.up, bounceDuration,
                                                                EaseType.easeInOutExpo, null,
                                                                go => Explode());
    }

    public void Explode(ExplosionParameter data, float delay = 0f)
    {
        if (explosion_prefab != null)
        {
            // The pooled copy is parented under the current stage; otherwise a plain instance is
            // created at the meteor's position.
            if (useObjectPool)
            {
                BattleController.Instance.gameObjectPool.Spawn(explosion_prefab,
                                                                transform.position,
                                                                explosion_prefab.transform.rotation,
                                                                BattleController.Instance.CurrentStage.transform
                    );
            }
            else
            {
                Instantiate(explosion_prefab, transform.position, explosion_prefab.transform.rotation);
            }
            if (cameraShakeCount % 5 == 0 && cameraShakeCount > 0)
            {
                cameraShakeCount = 0;
                PinballUtility.Instance.CameraShake(0.5f, 1f, 30f, 0, false);
            }
            else
            {
                cameraShakeCount++;
            }
        }



        if (effectedObjectHeap != null)
        {
            int num = Physics.OverlapSphereNonAlloc(transform.position, data.radius * BattleController.Instance.additionalExplosionRadiusMultiplier, effectedObjectHeap, effectableLayer);

            ExecuteExplosionToAllEffectedObjects(num);
        }

        if (OnMeteorExploded != null)
        {
            OnMeteorExploded(this);
        }

        // For example, with maxBounceAmount 2 the meteor explodes three times, at multipliers 1,
        // 0.5 and 0.25, and then is destroyed. With 0 it is destroyed after the first explosion.
        if (maxBounceAmount > 0 && bounceCount < maxBounceAmount)
        {
            StartCoroutine(Bounce());
            return;
        }
        Destroy(gameObject);
    }

    public void Explode(float delay = 0f)
    {
        Explode(explosionData, delay);
    }

    public ElementType GetElement()
    {
        return ElementType.Fire;
    }

    public void SetElement(ElementType element)
    {

    }
}

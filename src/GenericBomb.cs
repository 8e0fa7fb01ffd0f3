/*
 * Handles an explosive that, once Explode is called, either detonates at once or first runs a
 * blinking countdown coroutine. Detonation deactivates the bomb, shakes the camera and notifies
 * OnGenericBombExplode listeners. It then spawns the explosion effect and gathers colliders on
 * effectableLayer within the scaled radius. Each gathered object either has its ground surface
 * cleared or receives damage, hit recovery, a knockback or fall, and an optional elemental effect.
 * Afterwards the bomb returns itself to the pool or destroys itself. While active, damage or ball
 * contact can also set it off, and OnDisable resets per-use state so a pooled instance can be
 * reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;


public class GenericBomb : MonoBehaviour, IBomb, IElemental, IActive, IHasOwner<Character>, IOnAppyDamage, IEventSystemHandler
{
    public GameObject explosionFxPrefab;
    public Vector3 explosionPositionOffset;
    public float explosionScaleMultplier = 1f;
    public bool useObjectPool = true;

    public ElementType element;
    public bool canBeTriggerToExplosion;
    public bool canBeTriggerByBall;
    public bool canClearGroundFace = true;
    public bool explodeOnEnabled;
    public bool drawGizmos;

    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;

    /// <summary>
    /// Starting RGB of the blink color; each flash swaps green and blue between 0.8 and 0.2.
    /// </summary>
    protected float rValue = 0.8f;
    protected float gValue = 0.8f;
    protected float bValue = 0.8f;

    //Battle effect
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;

    //Damage calculation
    public DamageCalculator.Param damageParam;
    protected CalculatedDamageData damageData;
    protected Character owner;
    protected Animator anim;

    protected float ExplosionRadius
    {
        get
        {
            // The configured radius is scaled by a battle-wide multiplier held by
            // BattleController.
            return this.explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier;
        }
    }

    protected Color blinkColor;
    protected bool isActive;
    /// <summary>
    /// Buffer for OverlapSphereNonAlloc, sized 50 in Awake; colliders beyond that count are not
    /// reported.
    /// </summary>
    protected Collider[] heap; // Store detected target.
    protected int validExplodedTargetNum;
    protected Coroutine mainCoroutine;
    protected Renderer m_Renderer;
    protected Material sharedMaterialCopy;
    protected Material blinkMaterial;
    protected WaitForSeconds waitForExplosion;
    protected Rigidbody m_Rigidbody;

    float lastActiveTime = -99f;
    /// <summary>
    /// Ball contact within 0.5 s of activation is ignored; see OnTriggerEnter.
    /// </summary>
    float triggeredByBallDelay = 0.5f;

    [Header("Camera Shake")]
    public bool hasCameraShake = true;
    public float cameraShakeDuration = 0.3f;
    public float cameraShakeScale = 0.5f;

    Color gizmosColor = new Color(1f, 1f, 1f, 0.5f);

    /// <summary>
    /// Invoked once per immediate detonation, before the effect and damage; OnDisable clears it so
    /// subscribers do not carry over to the next use from the pool.
    /// </summary>
    public Action<GenericBomb> OnGenericBombExplode;

    Vector3 initScale;

    protected virtual void Awake()
    {
        this.m_Renderer = this.GetComponentInChildren<Renderer>();
        this.m_Rigidbody = GetComponent<Rigidbody>();

        anim = GetComponentInChildren<Animator>();
        // A per-instance copy of the renderer's shared material, which SetActive puts back on the
        // renderer.
        this.sharedMaterialCopy = new Material(this.m_Renderer.sharedMaterial);
        this.blinkMaterial = new Material(this.sharedMaterialCopy);
        this.heap = new Collider[50];
        this.damageData = new CalculatedDamageData(1, Relation.none, false, this.gameObject);
        this.waitForExplosion = new WaitForSeconds(.1f);

        initScale = this.transform.localScale;
    }

    protected virtual void OnEnable()
    {
        // Restores the scale recorded in Awake each time the object is enabled, such as on reuse
        // from the pool.
        this.transform.localScale = initScale;
    }
    protected virtual void OnDisable()
    {

        // Resets per-use state for pooling: it stops any countdown, restores the animator speed
        // raised during blinking, stops motion, re-enables the collider and drops subscribers.
        if (mainCoroutine != null)
            StopCoroutine(mainCoroutine);
        if (anim != null)
            anim.speed = 1f;
        if (m_Rigidbody != null)
            m_Rigidbody.velocity = Vector3.zero;

        var col = this.GetComponent<Collider>();
        if (col != null)
            col.enabled = true;

        OnGenericBombExplode = null;
        this.SetActive(false);
    }

    public void SetOwner(Character _owner)
    {
        this.owner = _owner;
    }
    public Character GetOwner()
    {
        return this.owner;
    }

    public void SetActive(bool active)
    {
        isActive = active;

        m_Renderer.material = this.sharedMaterialCopy;

        if (active)
        {
            // Starts the grace period checked in OnTriggerEnter.
            lastActiveTime = Time.time;
            if (anim != null)
                anim.Play("Idle");
        }
    }

    public bool IsActivated
    {
        get
        {
            return this.isActive;
        }
    }
    public virtual void Explode(float delay = 0)
    {
        this.Explode(this.explosionData, delay);
    }
    public virtual void Explode(ExplosionParameter data, float delay = 0)
    {
        this.explosionData = data;

        // A positive delay only starts the countdown, replacing any running one; the coroutine
        // later calls Explode(0) to detonate.
        if (delay > 0)
        {
            this.blinkColor = new Color(rValue, gValue, bValue, 1);
            if (this.mainCoroutine != null) StopCoroutine(mainCoroutine);
            mainCoroutine = StartCoroutine(this.DelayedExplodeCorouine(delay));
            return;
        }

        if (this.mainCoroutine != null) StopCoroutine(this.mainCoroutine);

        // Deactivating first stops OnApplyDamage and ball contact from starting this bomb again
        // while it is going off.
        this.SetActive(false);


        if (this.hasCameraShake)
            SingleInstance<PinballUtility>.Instance.CameraShake(this.cameraShakeDuration, this.cameraShakeScale);

        if (this.OnGenericBombExplode != null)
            OnGenericBombExplode(this);

        // Targets are gathered and hit only inside this block, so a bomb without an explosion
        // effect prefab deals no damage.
        if (this.explosionFxPrefab != null)
        {

            GameObject particleExplode = null;
            Vector3 explosionPosition = this.transform.position + this.explosionPositionOffset;
            if (useObjectPool)
            {
                particleExplode = SingleInstance<BattleController>.Instance.gameObjectPool
                .Spawn(this.explosionFxPrefab, explosionPosition, this.explosionFxPrefab.transform.rotation,SingleInstance<BattleController>.Instance.CurrentStage.transform);
            }
            else
            {
                particleExplode = Instantiate(this.explosionFxPrefab, explosionPosition, this.explosionFxPrefab.transform.rotation);
            }

            if (particleExplode != null)
                particleExplode.transform.localScale = this.explosionFxPrefab.transform.localScale * explosionScaleMultplier;
            validExplodedTargetNum = CheckAviableTargetsInArea();
            ExecuteExplosionToAllTargets();
        }

        if (useObjectPool)
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
        else
            Destroy(gameObject);
    }
    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // Damage never detonates the bomb at once; it starts a 0.2 s countdown, so one blast
        // reaching another active bomb can set it off in a chain.
        if (isActive && canBeTriggerToExplosion)
            this.Explode(this.explosionData, 0.2f);
    }
    public ElementType GetElement()
    {
        return this.element;
    }
    public void SetElement(ElementType _element)
    {
        this.element = _element;
    }
    System.Collections.IEnumerator DelayedExplodeCorouine(float delay)
    {
        var flashAmount = 10;
        // With a delay of 1 or more, it waits delay - 1 and then blinks 10 times at 0.1 s, so the
        // total equals the delay. Below 1, it waits the whole delay and then blinks ceil(delay /
        // 0.1) times. A delay of 0.25 therefore waits 0.25 s and adds 3 flashes, about 0.55 s in
        // all.
        if (delay >= 1)
        {
            var flashDelayMaintain = delay - 1;
            yield return new WaitForSeconds(flashDelayMaintain);
        }
            
        else
        {
            yield return new WaitForSeconds(delay);

            //Determine flash amount
            flashAmount = Mathf.CeilToInt(delay / .1f);
        }


        if(anim != null)
            anim.SetTrigger("trigExplosion");

        for (int i = 0; i < flashAmount; i++)
        {
            this.m_Renderer.sharedMaterial = this.blinkMaterial;
            this.blinkMaterial.color = blinkColor;
            // Abs(1 - x) swaps 0.8 and 0.2 on each flash, alternating the tint.
            blinkColor.g = Mathf.Abs(1 - blinkColor.g);
            blinkColor.b = Mathf.Abs(1 - blinkColor.b);

            if(anim != null)
                anim.speed = Mathf.Lerp(1f, 3f, (float)i / flashAmount);

            yield return this.waitForExplosion;
        }

        this.Explode(0f);
    }
    public virtual int CheckAviableTargetsInArea()
    {
        if (heap != null)
        {
            int amount = Physics.OverlapSphereNonAlloc(this.transform.position, this.ExplosionRadius, heap, effectableLayer);
            return amount;
        }
        return 0;
    }
    public virtual void ExecuteExplosionToAllTargets()
    {
        for (int i = 0; i < validExplodedTargetNum; i++)
        {
            Collider collider = heap[i];
            if (collider != null)
            {
                GameObject targetGameObject = collider.gameObject;

                // The bomb's own collider can fall inside its sphere and is skipped.
                if (targetGameObject == base.gameObject) continue;

                //Check ground face, can clear all.
                if (this.explosionData.canClearGroundSurface && CustomMethods.HasLayer(targetGameObject, GlobalSettings.groundSurfaceLayer))
                {
                    ExecuteEvents.Execute<IGroundSurface>(targetGameObject, null, (x, y) => x.OnAffectedByExplosion(this.gameObject));

                }
                else if (!targetGameObject.CompareTag(GlobalSettings.tag_neutral) &&
                    !targetGameObject.CompareTag(GlobalSettings.tag_human))
                {
                    Character targetCharacter = null;

                    var containerReference = targetGameObject.GetComponent<IAttributeContainerReference<Character>>();
                    if (containerReference != null)
                        targetCharacter = containerReference.GetClassInstance();

                    // targetCharacter stays null for objects without an attribute container
                    // reference, and the damage is still calculated and sent to them.
                    damageData = DamageCalculator.Calculate(owner, targetCharacter, 1, base.gameObject, damageParam);
                    ExecuteEvents.Execute<IOnAppyDamage>(targetGameObject, null, (x, y) => x.OnApplyDamage(damageData));

                    ExecuteEvents.Execute<IFaintable>(targetGameObject, null, (x, y) => x.EnterHitRecovery(1.0f, HitDegree.mid, HitAnimWay.normal, false));

                    //Execute physic impact to effected object.
                    this.ExecutePhysicImpactToEffectedObject(targetGameObject);

                    //Append battle effect if object is capable of receives effect.
                    if (this.elementalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(targetGameObject))
                    {
                        var efx = Singleton<BattleEffectPool>.Instance.Get(this.elementalEffect, this.elementalEffectParam, this.owner);
                        if (efx != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(targetGameObject, null, (x, y) => x.Add(efx));
                        }
                    }

                }
            }
        }
    }

    void ExecutePhysicImpactToEffectedObject(GameObject target)
    {
        // With physics on, only active targets whose IFaintable allows physical effects are blown
        // into the air. The explosion force is added only when the target's vertical velocity is
        // zero or downward.
        if (this.explosionPhysicData.applyPhsics)
        {
            //Explosion push character.
            if (this.explosionData.disableTarget && this.explosionData.disableTime > 0)
            {
                if (!ExecuteEvents.CanHandleEvent<IActive>(target) ||
                    !target.GetComponent<IActive>().IsActivated) return;

                var faintableTarget = target.GetComponent<IFaintable>();

                if (faintableTarget != null && faintableTarget.CanAffectPhysicalEffect)
                {

                    faintableTarget.BlowIntoAir(this.explosionData.disableTime, true, OnFallOnGround);
                    var velocity = target.GetComponent<Rigidbody>().velocity;
                    if (velocity.y <= 0)
                        target.GetComponent<Rigidbody>().AddExplosionForce(this.explosionPhysicData.explosionForce, this.transform.position,
                        ExplosionRadius * this.explosionPhysicData.explosionImpactRadiusMulitplier, this.explosionPhysicData.explosionUpModifier, ForceMode.Acceleration);
                }
            }
        }
        else
        {
            if(this.explosionData.disableTarget && this.explosionData.disableTime > 0)
            {

                var col = target.GetComponent<Rigidbody>();
                if(col != null)
                {
                    var direction = target.transform.position - transform.position;
                    // Offsets shorter than 1 are stretched to unit length, so a target near the
                    // center is pushed as hard as one 1 unit away, and beyond that the push grows
                    // with distance; for example, (0.3, 0, 0.4) becomes (0.6, 0, 0.8).
                    if (direction.sqrMagnitude < 1)
                        direction = direction.normalized;

                    // Flattening after normalizing keeps the push horizontal.
                    direction.y = 0;
                    if (col.velocity.y <= 0)
                        col.AddForce(direction * explosionPhysicData.explosionPushForce*1000,ForceMode.Force);
                }
                
                // Without physics, the target is knocked down for disableTime whether or not it
                // has a rigidbody.
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.FallDown(this.explosionData.disableTime, false, true, FallDownAnimWay.random));
            }
        }



    }
    void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        var physics = go.GetComponent<CharacterPhysics>();
        if (physics != null)
        {
            // Clears the landing delegate on the physics component before checking health; a
            // target that is dead on landing is sent OnDisappear.
            physics.delegateOnFallOnGround = null;
            var health = go.GetComponent<IHealth>();
            if (health.IsDead)
            {
                //Die
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
            }
        }

    }

    void OnTriggerEnter(Collider other)
    {
        // Ball contact explodes the bomb immediately, but only if this option is enabled, the bomb
        // is active, and more than 0.5 s have passed since the last activation.
        if (canBeTriggerByBall && Time.time - lastActiveTime > triggeredByBallDelay && CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer) && isActive)
        {
            this.Explode(0f);
        }
    }
}

/*
 * Oil patch that can catch fire and burn enemies standing in it. Its trigger handlers replace the
 * base ones, so balls skip the fever check, PinballGameLogic registration, enter and exit events,
 * group hooks and tint; a touch only records ballInTouch and may ignite the oil. Ignition comes
 * from a ball touch while the current hero is Fire, from a Fire explosion, or from an enemy
 * entering that already carries burn. Burning then plays larva particles and looping audio and
 * starts a periodic sphere check that burns and damages enemies; after duration it calls
 * StopBurning, which deactivates the patch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceOil : GroundSurfaceObject
{
    /// <summary>
    /// Parameters given to each burn effect applied on a tick.
    /// </summary>
    public BattleEffect.BasicParam zombieBurn;
    public float duration = 20f;
    public ParticleSystem larva;
    public ParticleSystem larvaSurFx;
    public float directDamageMultiplier = 0.5f;
    /// <summary>
    /// Seconds between sphere checks while burning.
    /// </summary>
    public float checkTriggerInterval = 1f;
    public bool isBurning;

    private Coroutine checkOverlappedColliderCoroutine;
    /// <summary>
    /// Result buffer for OverlapSphereNonAlloc; its 15 slots cap how many enemies one tick can hit.
    /// </summary>
    private Collider[] heap;
    private CalculatedDamageData damageData;
    public AudioClip sfx_burning;

    protected override void Awake()
    {
        base.Awake();

        heap = new Collider[15];
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        SetActive(true);
    }

    public override void SetActive(bool active)
    {
        if (!active)
        {
            // Deactivation ends any burn first; StopBurning clears isBurning before its own
            // SetActive(false), so that nested call stops at the flag.
            StopBurning();

            larva.gameObject.SetActive(false);
        }

        base.SetActive(active);
    }

    /// <summary>
    /// Start runs once per object, so a pooled patch keeps the outline it got the first time; the
    /// 20 pooled oil effects are added only in the battle scene.
    /// </summary>
    private void Start()
    {
        TransformMesh();

        if (GlobalGameController.currentScene.Equals("BattleScene"))
        {
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.oil, 20);
        }
    }

    public override void OnTriggerEnter(Collider col)
    {
        if (!isActive)
        {
            return;
        }

        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer) && doAffectZombie)
        {
            AffectZombie(col.gameObject);
        }

        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) && doAffectBall)
        {
            // Only records the ball and lets AffectBall decide on ignition.
            ballInTouch = col.GetComponent<PinballPhysicalLogic>();
            AffectBall(col.gameObject);
        }
    }

    private IEnumerator CheckOverlappedCollider(float _interval)
    {
        WaitForSeconds waitForInterval = new WaitForSeconds(_interval);
        SphereCollider sphereCollider = GetComponent<SphereCollider>();
        // Damage is fixed when the check starts, e.g. ATK 41 × 0.5 = 20.5, which Mathf.RoundToInt
        // rounds to the even 20.
        damageData.damage =
            Mathf.RoundToInt(directDamageMultiplier * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.GetAttribute(AttributeName.ATK).CurrentValue);
        while (isBurning)
        {
            // Each check waits first, so the first hit lands one interval after ignition;
            // isBurning is tested only before the wait.
            yield return waitForInterval;

            // The sphere matches the SphereCollider in world space; its radius is scaled by
            // lossyScale.x alone.
            int numOverlap = Physics.OverlapSphereNonAlloc(transform.TransformPoint(sphereCollider.center),
                                                      sphereCollider.radius * transform.lossyScale.x,
                                                      heap,
                                                      GlobalSettings.enemyLayer);

            for (int i = 0; i < numOverlap; i++)
            {
                GameObject zombie = heap[i].gameObject;

                // Each tick applies a new burn effect from the pool and the fixed damage to every
                // enemy found.
                if (doAffectZombie)
                {
                    BattleEffect onFire = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                    if (onFire != null)
                    {
                        onFire.param = zombieBurn;
                        ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) =>
                        {
                            x.Add(onFire, false);
                        });
                    }

                    ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) =>
                    {
                        x.OnApplyDamage(damageData, true);
                    });
                }
            }
        }
    }

    public override void OnTriggerExit(Collider col)
    {
        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) && doAffectBall)
        {
            // Exit only clears the record, because entry registered nothing.
            ballInTouch = null;
            StopAffectBall(col.gameObject);
        }
    }

    public override void AffectZombie(GameObject zombie)
    {
        // Only objects tagged as zombies that have an IEffectable handler are affected.
        if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie) && zombie.CompareTag(GlobalSettings.tag_zombie))
        {
            // An enemy that is already burning sets the oil alight; the oil effect is added on
            // every entry either way.
            if (zombie.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.burn) && !isBurning)
            {
                larva.Play();
                isBurning = true;
                StartCoroutine(Burning());
            }

            BattleEffect oilEff = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.oil, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            if (oilEff != null)
            {
                ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) =>
                {
                    x.Add(oilEff, false);
                });
            }
        }
    }

    public override void AffectBall(GameObject ball)
    {
        var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        // Ignition depends on the current hero's element, not on the ball.
        if (hero.Element == ElementType.Fire && !isBurning)
        {
            StartCoroutine(Burning());
        }
    }

    public override void OnAffectedByExplosion(GameObject explosion)
    {
        IElemental elemental = explosion.GetComponent<IElemental>();
        if (elemental != null)
        {
            OnAffectedByExplosion(elemental.GetElement());
        }
    }
    public override void OnAffectedByExplosion(ElementType elementType)
    {
        if (elementType == ElementType.Fire && !isBurning)
        {
            StartCoroutine(Burning());
        }
    }

    private IEnumerator Burning()
    {
        larva.Play();
        isBurning = true;

        // Stops any earlier checker so that only one ticks at a time.
        if (checkOverlappedColliderCoroutine != null)
        {
            StopCoroutine(checkOverlappedColliderCoroutine);
        }
        checkOverlappedColliderCoroutine = StartCoroutine(CheckOverlappedCollider(checkTriggerInterval));

        AudioManager.PlayAudio(this.m_Audio, this.sfx_burning, true);

        // The burn lasts duration seconds from ignition; later ignitions are refused while
        // isBurning holds.
        yield return new WaitForSeconds(duration);
        StopBurning();
    }

    private void StopBurning()
    {
        if (isBurning)
        {
            AudioManager.Stop(this.m_Audio);

            isBurning = false;
            larva.Stop();
            SetActive(false);
        }
    }

    protected override void TransformMesh()
    {
        base.TransformMesh();

        Mesh mesh = GetComponentInChildren<MeshFilter>().mesh;

        // The particle renderer gets the same reshaped mesh, so larvaSurFx renders with the
        // patch's outline.
        ParticleSystemRenderer psRenderer = larvaSurFx.gameObject.GetComponent<ParticleSystemRenderer>();
        psRenderer.mesh = mesh;
    }
}

/*
 * Runs a timed water patch on the ground that chills enemies while they stand in it and can be
 * charged with an element. A ball entering it, or an elemental explosion, starts addElement, which
 * sets additiveElem, swaps visuals and sound, and starts CheckOverlappedCollider to strike
 * overlapping enemies at a fixed interval until the charge times out. Water freezes the surface
 * and knocks moving enemies down, while Electricity shocks them. Update counts lifeTimer down and
 * deactivates the patch, and OnEnable reverts any charge left behind by coroutines that OnDisable
 * stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceWater : GroundSurfaceObject
{
    /// <summary>
    /// Seconds between overlap scans: this one while frozen (Water) and the next while charged
    /// (Electricity); addElement picks one.
    /// </summary>
    public float checkIceInterval;
    public float checkElecInterval;
    public float fallDownDuration;
    public float shockDuration;
    public float elementDuration;

    public ParticleSystem iceFogFx;
    public ParticleSystem elecFx;
    public ParticleSystem waterFx;
    public ParticleSystem dyingFx;

    public BattleEffect.BasicParam chillParam;

    /// <summary>
    /// None while uncharged, Water when frozen and Electricity when charged. Both trigger handlers
    /// and the scan branch on it, and any value other than None blocks a new charge.
    /// </summary>
    [HideInInspector]
    public ElementType additiveElem;

    public GameObject fx_ballEnter_prefab;

    private Coroutine checkOverlappedColliderCoroutine;
    /// <summary>
    /// Reused result buffer for the overlap scan, sized 15 in Awake, so a scan handles at most the
    /// first 15 enemy colliders it finds.
    /// </summary>
    private Collider[] heap;

    private bool isDying;

    [Header("Frozen")]
    public Renderer surfaceRenderer;
    public Material frozenMat;
    private Material defaultMat;

    [Header("Audio")]
    public AudioClip sfx_frozen;
    public AudioClip sfx_shocked;

    protected override void Awake()
    {
        base.Awake();
        heap = new Collider[15];
        // Captured once so that freezing can add frozenMat as a second material and the surface
        // can later be restored to just this one.
        defaultMat = surfaceRenderer.sharedMaterial;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnDisable stops all coroutines, so a charge cut short never reaches the revert step at
        // the end of addElement; this block does that revert instead when the object is enabled
        // again.
        if (additiveElem != ElementType.None)
        {
            AudioManager.Stop(m_Audio);
            if (additiveElem == ElementType.Water)
            {
                waterFx.Play();
            }
            iceFogFx.Stop();
            iceFogFx.Clear();
            elecFx.Stop();
            surfaceRenderer.materials = new[] { defaultMat };
            additiveElem = ElementType.None;
        }
        // Also clears isDying so the dying effect can trigger again in the new lifetime.
        SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }

    private void Start()
    {
        TransformMesh();

        if (GlobalGameController.currentScene.Equals("BattleScene"))
        {
            // Pre-fills 20 pooled shock effects, which GetShocked later takes from the pool; this
            // is done only in the battle scene.
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.shock, 20);
        }
    }

    protected override void Update()
    {
        if (isActive)
        {
            if (lifeTimer > 0f)
            {
                lifeTimer -= Time.deltaTime;

                // Plays the dying effect once when fewer than 10 seconds remain; isDying keeps it
                // from restarting every frame.
                if (lifeTimer < 10f && !isDying)
                {
                    dyingFx.Play();
                    isDying = true;
                }
            }
            else if (lifeTimer < 0f)
            {
                // Reached only after lifeTimer drops below zero. Clamping it to 0 stops both
                // branches from running again, so the patch is deactivated a single time. A timer
                // of exactly 0 triggers neither branch.
                lifeTimer = 0f;
                SetActive(false);
            }
        }
    }

    public override void SetActive(bool active)
    {
        if (!active)
        {
            elecFx.gameObject.SetActive(false);
        }
        else
        {
            isDying = false;
        }

        base.SetActive(active);
    }

    public override void OnTriggerEnter(Collider col)
    {
        if (!isActive)
        {
            return;
        }

        if (col.gameObject.HasLayer(GlobalSettings.enemyLayer) && doAffectZombie)
        {
            AffectZombie(col.gameObject);
        }

        if (col.gameObject.HasLayer(GlobalSettings.ballLayer) && doAffectBall)
        {
            ballInTouch = col.GetComponent<PinballPhysicalLogic>();
            AffectBall(col.gameObject);

            // Spawns the entry effect unless the surface is frozen, half a unit from the ball
            // toward the patch centre. For example, a ball 3 units east of the centre gets the
            // effect 2.5 units east of it.
            if (additiveElem != ElementType.Water && fx_ballEnter_prefab != null)
            {
                Vector3 pos = col.transform.position;
                pos += (transform.position - pos).normalized * 0.5f;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_ballEnter_prefab, pos, fx_ballEnter_prefab.transform.rotation);
            }
        }
    }

    IEnumerator CheckOverlappedCollider(float _interval)
    {
        var waitForInterval = new WaitForSeconds(_interval);
        SphereCollider sphereCollider = GetComponent<SphereCollider>();
        // Loops until addElement resets additiveElem to None. The wait comes first, so the first
        // scan happens one interval after the charge starts.
        while (additiveElem != ElementType.None)
        {
            yield return waitForInterval;

            // The sphere matches the trigger collider in world space, with its radius scaled only
            // by the x component of the lossy scale.
            int colliderCount = Physics.OverlapSphereNonAlloc(transform.TransformPoint(sphereCollider.center), sphereCollider.radius * transform.lossyScale.x, heap, GlobalSettings.enemyLayer);
            GameObject go;
            for (int i = 0; i < colliderCount; i++)
            {
                go = heap[i].gameObject;
                // Each enemy still overlapping is struck again on every scan, so the same enemy
                // can be hit several times during one charge.
                if (doAffectZombie)
                {
                    switch (additiveElem)
                    {
                        case ElementType.Water:
                            //To see if this zombie is moving
                            BasicCharacterMove bcm = go.GetComponent<BasicCharacterMove>();
                            if (bcm == null || bcm.IsMoving == false)
                            {
                                // continue moves on to the next collider, so enemies standing
                                // still are not knocked down.
                                continue;
                            }

                            StartCoroutine(WaitAndFallDown(Random.Range(0.8f, 1.5f), go.GetComponent<IFaintable>()));
                            break;

                        case ElementType.Electricity:
                            StartCoroutine(GetShocked(Random.Range(0.8f, 1.5f), go, go.GetComponent<IFaintable>()));
                            break;

                        default:
                            break;
                    }
                }
            }
        }
    }

    public override void OnTriggerExit(Collider col)
    {
        if (!isActive)
        {
            return;
        }

        if (col.gameObject.HasLayer(GlobalSettings.ballLayer) && doAffectBall)
        {
            ballInTouch = null;
            StopAffectBall(col.gameObject);
        }

        if (col.gameObject.HasLayer(GlobalSettings.enemyLayer) && doAffectZombie)
        {
            // Leaving the patch ends any chill effect on the enemy, including the one that
            // entering applied.
            IEffectable effectable = col.gameObject.GetComponent<IEffectable>();
            if (effectable != null && effectable.ContainsEffect(BattleEffectName.chill))
            {
                effectable.GetEffect(BattleEffectName.chill).Die();
            }
        }
    }

    public override void AffectZombie(GameObject zombie)
    {
        // Only objects tagged as zombies that handle IEffectable are chilled or struck. An
        // existing chill is kept rather than stacked.
        if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie) && zombie.CompareTag(GlobalSettings.tag_zombie))
        {
            if (!zombie.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.chill))
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) =>
                    {
                        x.Add(effect);
                    });
                }
            }

            // An enemy entering a charged patch is struck at once, with the same checks that each
            // later scan uses.
            switch (additiveElem)
            {
                case ElementType.Water:
                    //To see if this zombie is moving
                    BasicCharacterMove bcm = zombie.GetComponent<BasicCharacterMove>();
                    if (bcm == null || bcm.IsMoving == false)
                    {
                        break;
                    }

                    StartCoroutine(WaitAndFallDown(Random.Range(0.8f, 1.5f), zombie.GetComponent<IFaintable>()));
                    break;

                case ElementType.Electricity:
                    StartCoroutine(GetShocked(Random.Range(0.8f, 1.5f), zombie, zombie.GetComponent<IFaintable>()));
                    break;

                default:
                    break;
            }
        }
    }

    public override void AffectBall(GameObject ball)
    {
        //add element
        if (additiveElem == ElementType.None)
        {
            // The charge takes the current hero's element, not one from the ball. Once charged,
            // further balls add nothing until the charge runs out.
            Hero _hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
            StartCoroutine(addElement(elementDuration, _hero.Element));
        }
    }

    public override void StopAffectBall(GameObject ball)
    {
    }

    public override void OnAffectedByExplosion(GameObject explosion)
    {
        // Ignores explosions while fewer than 4 seconds of life remain or a charge is already
        // active. Explosions charge for a fixed 15 seconds rather than elementDuration.
        if (lifeTimer < 4f || additiveElem != ElementType.None)
        {
            return;
        }

        // Explosions without an IElemental component are ignored.
        IElemental _iElem = explosion.GetComponent<IElemental>();
        if (_iElem != null)
        {
            OnAffectedByExplosion(_iElem.GetElement());
        }
    }

    public override void OnAffectedByExplosion(ElementType elementType)
    {
        // The guard is repeated because this overload can also be called directly.
        if (lifeTimer < 4f || additiveElem != ElementType.None)
        {
            return;
        }

        StartCoroutine(addElement(15f, elementType));
    }

    IEnumerator WaitAndFallDown(float seconds, IFaintable faintable)
    {
        // Skips targets without IFaintable and those already fainting when the coroutine starts.
        if (faintable == null || faintable.InFaint)
        {
            yield break;
        }

        if (seconds > 0)
        {
            yield return new WaitForSeconds(seconds);
        }

        // Randomises the fall by ±20%; for example, a fallDownDuration of 2 gives 1.6 to 2.4
        // seconds.
        float dur = fallDownDuration * Random.Range(0.8f, 1.2f);
        faintable.FallDown(dur);
    }

    IEnumerator GetShocked(float seconds, GameObject zombie, IFaintable faintable)
    {
        if (faintable == null || faintable.InFaint)
        {
            yield break;
        }

        yield return new WaitForSeconds(seconds);

        // The same ±20% spread applies to the shock length.
        float dur = shockDuration * Random.Range(0.8f, 1.2f);
        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        if (effect != null)
        {
            effect.param = new BattleEffect.BasicParam(dur, 0, false);

            ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) =>
            {
                x.Add(effect);
            });
        }
    }

    IEnumerator addElement(float duration, ElementType elem)
    {
        float interval = 5f;

        // Only Water and Electricity can charge the surface. Any other element ends the coroutine
        // before additiveElem is set, so the surface stays uncharged.
        switch (elem)
        {
            case ElementType.Water:
                waterFx.Stop();

                iceFogFx.Play();
                interval = checkIceInterval;

                AudioManager.Stop(m_Audio);
                AudioManager.PlayAudio(m_Audio, sfx_frozen, false);

                // Adds the frozen material on top of the default one instead of replacing it.
                surfaceRenderer.materials = new[] { defaultMat, frozenMat };
                break;

            case ElementType.Electricity:
                AudioManager.Stop(m_Audio);
                elecFx.Play();
                interval = checkElecInterval;
                // The shock sound loops, so it has to be stopped after the wait below.
                AudioManager.PlayAudio(m_Audio, sfx_shocked, true);
                break;

            default:
                yield break;
        }

        // Set before the scan starts, because StartCoroutine runs the scan up to its first yield
        // immediately, and the scan's loop exits at once while additiveElem is None.
        additiveElem = elem;

        // Stops any previous scan so that only one runs, at this charge's interval.
        if (checkOverlappedColliderCoroutine != null)
        {
            StopCoroutine(checkOverlappedColliderCoroutine);
        }

        checkOverlappedColliderCoroutine = StartCoroutine(CheckOverlappedCollider(interval));

        yield return new WaitForSeconds(duration);

        // Reached only if the object stays enabled for the full duration; otherwise OnEnable
        // performs this revert.
        AudioManager.Stop(m_Audio);

        switch (elem)
        {
            case ElementType.Water:
                waterFx.Play();

                iceFogFx.Stop();
                iceFogFx.Clear();

                surfaceRenderer.materials = new[] { defaultMat };
                break;

            case ElementType.Electricity:
                elecFx.Stop();
                break;

            default:
                break;
        }

        // Resetting to None also ends the scan loop at its next check and lets balls and
        // explosions charge the surface again.
        additiveElem = ElementType.None;
    }
}

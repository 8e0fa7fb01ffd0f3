/*
 * Ball hits grow this bomb until its countdown runs out, and then it explodes with a radius,
 * damage and visual scale that all depend on how often it was hit. enableBomb must be called to
 * start the countdown in explosionTimer, which then calls Explode. Explode fills the explosion
 * fields read by GenericBomb before handing off to the base class. OnBallHit feeds addHit, which
 * enlarges the model and the range ring. When chillOnHit is set, addHit also chills nearby targets
 * and lengthens the fuse while speeding it up. With linkHits, each hit is copied once to every
 * other bomb in linkList.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class MegaBombArtisan : GenericBomb, IBallHit
{
    [Header("Bomb stuff")]
    public float bombTimer = 10;
    public int explosionMaxScale = 3;
    public int maxHits = 15;
    public BattleEffectName additionalEffect = BattleEffectName.chill;

    //bomb growth stuff
    public float sizeIncreasePerHit;
    public float baseDamage;
    public float damagePerHit;
    public float baseRange;
    public float rangePerHit;

    //bomb growth visualization
    public Transform bombModelTransform;
    public Transform explosionRangeTransform;
    Vector3 bombModelInitScale;

    [Header("Extra stuff")]
    public bool chillOnHit;
    public BattleEffect.BasicParam effectParam;
    public List<MegaBombArtisan> linkList;
    public bool linkHits;
    public ParticleSystem fx_chill;

    //timer visual vfx
    [Header("Timer VFX")]
    public GameObject timer_prefab;
    public Vector3 timer_posOffset;
    UIBar timer_instance;

    [Header("Bomb Animation")]
    public float preExplosion_interval_max = 2f;
    public float preExplosion_interval_min = 0.2f;
    protected float timerMultiplier = 1f;

    //anim
    PrepExplosionAnimation prepExplosionAnimation;

    protected float timer;
    float hits;
    Collider[] slowTargetHeap = new Collider[50];

    /// <summary>
    /// The quadratic term is scaled down by HitMultiplier. For example, baseDamage 10, damagePerHit
    /// 2 and 5 hits give 10 + 10 + 25 × 0.5 = 32.5.
    /// </summary>
    public float CalculatedExplosionDamage
    {
        get
        {
            return baseDamage + damagePerHit * hits + hits * hits * HitMultiplier;
        }
    }

    /// <summary>
    /// Grows linearly: baseRange 2, rangePerHit 0.5 and 4 hits give 4.
    /// </summary>
    public float CalculatedExplosionRange
    {
        get
        {
            return baseRange + rangePerHit * hits;
        }
    }

    /// <summary>
    /// Equals 5 / (hits + 5), so it is 1 at zero hits, 0.5 at 5 hits and 0.25 at 15, damping growth
    /// as hits pile up.
    /// </summary>
    public float HitMultiplier
    {
        get
        {
            return 1f - (hits / (hits + 5f));
        }
    }

    protected override void Awake()
    {
        base.Awake();
        prepExplosionAnimation = GetComponentInChildren<PrepExplosionAnimation>();
        // Stored once so OnEnable can restore the starting size after a grown bomb is re-enabled.
        bombModelInitScale = bombModelTransform.localScale;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        hits = 0;
        bombModelTransform.localScale = bombModelInitScale;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Puts the range ring back at baseRange; from then on addHit adds rangePerHit per hit, so the
    /// ring's scale matches CalculatedExplosionRange.
    /// </summary>
    public void enableBomb()
    {
        hits = 0;
        timerMultiplier = 1f;
        explosionRangeTransform.localScale = Vector3.one * baseRange;
        StartCoroutine(explosionTimer());
    }

    IEnumerator explosionTimer()
    {
        BattleController battleController = BattleController.Instance;

        // The timer bar is spawned from the pool only the first time and reused on later runs.
        if (timer_instance == null)
        {
            GameObject timerObj = BattleController.Instance.gameObjectPool.Spawn(timer_prefab, transform.position + timer_posOffset,
                                                                        timer_prefab.transform.rotation,
                                                                        WorldUILogic.Instance.transform
                                                );
            

            if (timerObj != null)
            {
                timer_instance = timerObj.GetComponent<UIBar>();
            }
        }
        if (timer_instance != null)
        {
            timer_instance.transform.position = transform.position + timer_posOffset;

            timer_instance.gameObject.SetActive(true);
            timer_instance.CurrentValue = 0;
            timer_instance.UpdateInstantly();
        }

        timer = bombTimer;

        if (prepExplosionAnimation != null)
        {
            StartCoroutine(prepExplosionAnimation.PlayAnimation(-1));
        }
        while (timer > 0 )
        {
            // The countdown freezes while there is no battle controller or the battle is not in
            // the stage state.
            if(battleController == null ||  battleController.CurrentBattleState != BattleController.State.inStage)
            {
                yield return null;
                continue;
            }
            // timerMultiplier rises with chill hits, so each chilled hit makes the fuse burn
            // faster.
            timer -= Time.deltaTime * timerMultiplier;

            // Clamped because timer can rise above bombTimer through addHit. For example,
            // bombTimer 10 with 2.5 left gives progress 0.75.
            float progress = Mathf.Clamp01(1f - (timer / bombTimer));
            if (timer_instance != null)
            {
                timer_instance.SetValue(progress);
            }

            if (prepExplosionAnimation != null)
            {
                // This is the remaining fraction of the fuse. Below 0.3 it snaps to 0, so the
                // final stretch pulses at the minimum interval. With the defaults, half the fuse
                // left gives 0.2 + 0.5 × 1.8 = 1.1 seconds.
                float normProgress = 1f - progress;
                if(normProgress < 0.3f)
                {
                    normProgress = 0f;
                }
                float interval = Mathf.Lerp(preExplosion_interval_min, preExplosion_interval_max, normProgress);
                prepExplosionAnimation.SetInterval(interval);
            }

            yield return null;
        }
        Explode(0);
    }

    public override void Explode(float delay = 0)
    {
        explosionData.radius = CalculatedExplosionRange;
        damageParam.damageRange = new Vector2(CalculatedExplosionDamage, CalculatedExplosionDamage);
        // For example, a range of 4 against baseRange 2 gives scale 2. The scale is capped at
        // explosionMaxScale.
        explosionScaleMultplier = Mathf.Min(CalculatedExplosionRange / baseRange, explosionMaxScale);

        if(timer_instance != null && timer_instance.gameObject != null)
        {
            timer_instance.gameObject.SetActive(false);
        }
        base.Explode(delay);
    }

    /// <summary>
    /// Hits past maxHits are ignored, which also caps the damage and the range.
    /// </summary>
    public void addHit()
    {
        if (hits >= maxHits)
        {
            return;
        }
        hits++;

        // HitMultiplier is read after the increment, so the first hit grows the model by 5/6 of
        // sizeIncreasePerHit.
        bombModelTransform.localScale += Vector3.one * sizeIncreasePerHit * HitMultiplier;
        explosionRangeTransform.localScale += Vector3.one * rangePerHit;

        if (chillOnHit)
        {
            fx_chill.Play();
            // Uses the range already raised by this hit. Only as many colliders as slowTargetHeap
            // holds (50) are returned.
            int amount = Physics.OverlapSphereNonAlloc(transform.position, CalculatedExplosionRange, slowTargetHeap, effectableLayer);
            for (int i = 0; i < amount; i++)
            {
                Collider c = slowTargetHeap[i];
                if (c != null)
                {
                    if (additionalEffect != BattleEffectName.none)
                    {
                        if (ExecuteEvents.CanHandleEvent<IEffectable>(c.gameObject))
                        {
                            // Each target gets its own pooled effect, and all of them share the
                            // same effectParam.
                            BattleEffect addEffect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);
                            if (addEffect != null)
                            {
                                addEffect.param = effectParam;
                                ExecuteEvents.Execute<IEffectable>(c.gameObject, null,
                                    (x, y) => x.Add(addEffect,false));
                            }
                        }
                    }
                }
            }

            //increase duration
            if(timer < 10)
            {
                // Adds a second while under ten seconds remain, and raises the burn speed by 0.05
                // per chilled hit. For example, four hits give a multiplier of 1.2.
                timer ++;
                timerMultiplier += 0.05f;
            }
        }
    }

    /// <summary>
    /// Linked bombs receive addHit directly rather than OnBallHit, so a hit spreads only one level
    /// and cannot loop back through the links.
    /// </summary>
    public void OnBallHit(Collider ball, Vector3 position)
    {
        addHit();

        if (linkHits)
        {
            for (int i = 0; i < linkList.Count; i++)
            {
                if (linkList[i] != this)
                {
                    linkList[i].addHit();
                }
            }
        }
    }
}

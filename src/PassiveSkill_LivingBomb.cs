/*
 * Each time the ball leaves the playfield after the battle has begun, an explosion goes off at a
 * randomly chosen living zombie. Every collider on the damagable layer within a level-based radius
 * is damaged through the current hero's damage calculation. Those with a rigidbody, other than
 * zombie props, are also knocked into the air and thrown outward. The subscription waits for the
 * battle to start and is dropped on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_LivingBomb : PassiveSkill
{
    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;
    public LayerMask damagableLayer;
    public DamageCalculator.Param param;
    public ParticleSystem explosionFx;
    public AudioClip audio_explosion;
    public float upwardForceBaseMultiplier;
    public int baseForceStrengh;

    /// <summary>
    /// Each level adds 10% of the base, e.g. a base of 1000 at level 3 gives 1000 + 300 = 1300.
    /// </summary>
    private float forceStrength
    {
        get
        {
            return baseForceStrengh + 0.1f * baseForceStrengh * level;
        }
    }

    /// <summary>
    /// Grows by 0.2 per level: level 1 is 2.7 and level 5 is 3.5.
    /// </summary>
    private float explosionRadius
    {
        get
        {
            return 2.5f + 0.2f * level;
        }
    }
    /// <summary>
    /// Levels outside 1 to 5 give 0.
    /// </summary>
    private float damageMultiplier
    {
        get
        {
            if (level == 1)
            {
                return 1;
            }
            if (level == 2)
            {
                return 1.5f;
            }
            if (level == 3)
            {
                return 2;
            }
            if (level == 4)
            {
                return 2.5f;
            }
            if (level == 5)
            {
                return 3;
            }
            return 0;
        }
    }

    /// <summary>
    /// Seconds passed to BlowIntoAir; levels outside 1 to 5 give 0.
    /// </summary>
    private float fallDownDuration
    {
        get
        {
            if (level == 1)
            {
                return 2.8f;
            }
            if (level == 2)
            {
                return 3.2f;
            }
            if (level == 3)
            {
                return 3.7f;
            }
            if (level == 4)
            {
                return 4.4f;
            }
            if (level == 5)
            {
                return 5.6f;
            }
            return 0;
        }
    }

    /// <summary>
    /// The base multiplier scaled by 1 + 0.1 × level, so level 5 is 1.5 times the base.
    /// </summary>
    private float upwardForceMultiplier
    {
        get
        {
            return upwardForceBaseMultiplier * (1 + 0.1f * level);
        }
    }

    private void Awake()
    {
    }

    private void OnEnable()
    {
        
        StartCoroutine(DelayStart());
    }

    private void OnDisable()
    {
        PinballGameLogic.OnBallOutOfBounds -= PinballGameLogic_OnBallOutOfBounds;
    }

    System.Collections.IEnumerator DelayStart()
    {
        // Subscribing only once the battle has begun keeps ball losses before the battle from
        // setting off explosions.
        yield return new WaitUntil(()=>SingleInstance<BattleController>.Instance.IsBattleBegan);
        PinballGameLogic.OnBallOutOfBounds += PinballGameLogic_OnBallOutOfBounds;
    }

    private void PinballGameLogic_OnBallOutOfBounds(PinballGameLogic obj)
    {
        // Without this check, the random pick below would index an empty list.
        if(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count == 0)
        {
            return;
        }
        // Random.Range with ints excludes the upper bound, so the index always falls inside the
        // list.
        Vector3 center = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[Random.Range(0, SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count)].transform.position;

        // At most 50 colliders are processed per explosion; any more found by the overlap are
        // dropped.
        var hitColliders = new Collider[50];
        int n = Physics.OverlapSphereNonAlloc(center, explosionRadius, hitColliders, damagableLayer);
        for (int i = 0; i < n; i++)
        {
            Collider hit = hitColliders[i];
            var hitRb = default(Rigidbody);
            if (hit != null)
            {
                hitRb = hit.GetComponent<Rigidbody>();

                // Zombie props take the damage below but are not pushed.
                if (hitRb != null && hit.GetComponent<ZombiePropLogic>() == null)
                {
                    applyExplosionForce(hitRb, center);
                }
                // A damage result is computed for each hit collider, with the level's damage
                // multiplier applied.
                var cdd = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null,damageMultiplier, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, param);
                ExecuteEvents.Execute<IOnAppyDamage>(hit.gameObject, null, (x, y) => x.OnApplyDamage(cdd));
            }
        }
        explosionFx.transform.position = center;
        explosionFx.Play();
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_explosion, false);
    }

    public void applyForce(Rigidbody rb,Vector3 force)
    {
        rb.AddForce(force*forceStrength,ForceMode.Impulse);
    }

    public void applyExplosionForce(Rigidbody rb, Vector3 position)
    {
        // The target is told to faint before the impulse is applied.
        ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x, y) => x.BlowIntoAir(fallDownDuration));
        rb.AddExplosionForce(forceStrength,position, explosionRadius, upwardForceMultiplier, ForceMode.Impulse);
    }
}

/*
 * Drives a drone that latches onto an enemy, drains it while hovering close, grows as it fills,
 * then flies to a hero's HP display and heals. setTarget starts an attack, and FixedUpdate moves
 * the drone around the target and adds up drained points while it is in range. Once healThreshold
 * is reached, FinishAttack releases the enemy and HealHero picks a hero and tweens the drone to
 * that hero's HP number. OnDestinationReached applies the heal and returns the drone to the ball.
 * The healing flag keeps the drone from being retargeted or following the ball during that flight,
 * and SetTier supplies the heal amount, the drain speed, the poison duration and the heal-all
 * mode.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class DroneVampire : Drone {

    public enum healType
    {
        healAll,
        healCurrent,
        healLowest
    }

    public LayerMask attackableLayer;
    public GameObject collecitve_health;
    public GameObject particle_aura_prefab;
    public GameObject particle_burst;
    Vector3 hpbar_position;
    public float minScale = 1f;
    public float maxScale = 2.5f;
    public float verticalOffsetMultiplier = 0.9f;
    public float lerpSpeed = 20f;
    public float hitTargetTimeMin = 0.3f;
    public float hitTargetTimeMax = 1.5f;
    public float followBallSmooth = 10f;
    public float bloodBurstPositionDiff = 0.05f;
    public float flyingRadius = 0.5f;
    public float flyingOverBallRadius = 0.3f;
    private float drainHealthSpeed = 0.5f;
    private int healthAmount = 1;
    private Hero lowestHPHero;
    private float healThreshold = 10f;
    private float poisonDuration;

    public float attackTimeMin = 0.1f;
    public float attackTimeMax = 0.3f;

    private GameObject particle_aura_instance;
    public int maxExplosionDamage=10;

    #region "property read"
    public int droneNumber { get; set; }

    public GameObject target { get; set; }

    public Transform ballTransform { get; set; }

    /// <summary>
    /// The drone is free for a new target only when it is neither attacking nor flying to heal.
    /// </summary>
    public bool IsAvailable
    {
        get { return !hasTarget && !healing; }
    }
    #endregion

    Vector3 destination;
    Vector3 cDestination;

    float hitTargetTimer;
    float drainnedHealthPoint;
    float attackTimer;
    bool attacking;

    private bool hasTarget = false;
    private bool healing = false;
    private bool healAll = true;

    /// <summary>
    /// Disabling mid-attack still runs FinishAttack, so the target is poisoned and the aura goes
    /// back to the pool.
    /// </summary>
    void OnDisable()
    {
        FinishAttack();
    }

    IActive targetActive;
    Vector3 vecToTarget;
    Vector3 targetTopPosition;

    public void setTarget(GameObject obj)
    {
        // Ignored while a target is held.
        if (target == null)
        {
            target = obj;
            hasTarget = true;

            targetActive = target.GetComponent<IActive>();
            // Only the height of the target's physical size is kept, so the hover point sits
            // straight above the target.
            targetTopPosition = ObjectPhysicScale.GetGameObjectPhysicScale(target);
            targetTopPosition.x = targetTopPosition.z = 0;
            hitTargetTimer = hitTargetTimeMax;
        }
    }

    public void FixedUpdate()
    {
        if (hasTarget && target!=null && target.activeSelf)
        {
            // the timer used to change healing points in a volatile way, hitTargetTimeMax -> hitTargetTimeMin
            float damagePercentage = drainnedHealthPoint / healThreshold;

            // Hover centre above the target, scaled by verticalOffsetMultiplier.
            Vector3 top = target.transform.position + targetTopPosition * verticalOffsetMultiplier;
            if (attackTimer < 0)
            {
                // damagePercentage is drained points over healThreshold, and Mathf.Lerp clamps
                // it to 0..1; e.g. 5 drained of the 10-point threshold gives 0.5, so with the defaults the
                // next hop comes after 0.2s instead of 0.3s.
                attackTimer = Mathf.Lerp(attackTimeMax, attackTimeMin, damagePercentage);
                ErraticMovement(top, target.transform.localScale.y);
                attacking = !attacking;
            }
            else
            {
                attackTimer -= Time.deltaTime;
            }

            transform.position = Vector3.Lerp(transform.position, destination, lerpSpeed * Time.deltaTime);

            float dist = CustomMethods.GetSquaredHorizontalDistance(transform.position, target.transform.position);
            // The drone drains only within a horizontal radius of 1 + flyingRadius, compared
            // squared: the default 0.5 gives 1.5, which is checked as 2.25.
            float flyingOverTargetRadius = 1 + flyingRadius;
            // A target that deactivates ends the attack without any healing.
            if (targetActive != null && !targetActive.IsActivated)
            {
                FinishAttack();
                return;
            }
            if (target != null && dist <= flyingOverTargetRadius * flyingOverTargetRadius)
            {
                // the more blooded it is, the bigger it expands
                drainnedHealthPoint += drainHealthSpeed * Time.deltaTime;
                // Scale rises from minScale toward maxScale as the drone fills: 5 of the 10-point
                // threshold gives 1.75 with the defaults. At the default drain of 0.5 per second,
                // a full drain takes 20 seconds.
                transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, drainnedHealthPoint / healThreshold);

                // hit target
                if (hitTargetTimer > 0)
                {
                    hitTargetTimer -= Time.deltaTime;
                }
                else
                {
                    // The stagger interval shrinks from hitTargetTimeMax toward hitTargetTimeMin
                    // as damagePercentage rises.
                    hitTargetTimer = Mathf.Lerp(hitTargetTimeMax, hitTargetTimeMin, damagePercentage);

                    Vector3 burstPosition = top + Vector3.forward * 0.5f * target.transform.localScale.z;
                    burstPosition += (Vector3)Random.insideUnitCircle * bloodBurstPositionDiff;
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_burst, burstPosition, particle_burst.transform.rotation, null);
                    AudioManager.PlayAudio(m_Audio, sfx_hit);
                    ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(0.5f, HitDegree.mid, HitAnimWay.normal, false));
                }

                // when the healing is done
                if (drainnedHealthPoint >= healThreshold)
                {
                    // FinishAttack runs before HealHero, so the enemy is released and poisoned
                    // before the drone flies off.
                    FinishAttack();
                    HealHero();
                }
            }
        }
        else
        {
            // During the heal flight the drone does not follow the ball, because iTween is moving
            // it.
            if(healing)
            {
                FinishAttack();
                return;
            }
            FinishAttack();

            if(ballTransform!=null)
            {
                // Orbits the ball on a circle of flyingOverBallRadius at height 1 +
                // 0.25*droneNumber, turning faster for higher numbers so the drones stay apart.
                Vector3 wantedPos = ballTransform.position + new Vector3(Mathf.Cos(Time.time * (1 + droneNumber))*flyingOverBallRadius, 1f + 0.25f * droneNumber, Mathf.Sin(Time.time * (1 + droneNumber)) * flyingOverBallRadius);
                transform.position = Vector3.Lerp(transform.position, wantedPos, followBallSmooth * Time.deltaTime);
            }
        }
    }

    private void FinishAttack()
    {
        // Poison is applied only if the tier gave a positive duration.
        if(target!=null && poisonDuration>0)
        {
            BattleEffect be = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            be.param.duration = poisonDuration;
            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(be, false));
        }

        target = null;
        hasTarget = false;
        if(particle_aura_instance!=null)
        {
            // The aura goes back to the pool instead of being destroyed.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(particle_aura_instance);
            particle_aura_instance = null;

        }
    }



    void ErraticMovement(Vector3 center, float scale = 1)
    {
        // randomly choose new destination around the enemy
        if (attacking)
        {
            destination = 2 * center - transform.position;
        }
        else
        {
            destination = center + (UnityEngine.Random.onUnitSphere * flyingRadius*scale*scale);
        }
        Vector3 destSphere = UnityEngine.Random.onUnitSphere;
        // destination ends as a random point on a sphere of flyingRadius around the centre when
        // attacking, and half that radius otherwise.
        destination = center + destSphere * flyingRadius * (attacking ? 1 : 0.5f);
    }

    void CircularMovement(Vector3 center, float radius, float height, float t)
    {
        float angle = t * Mathf.Deg2Rad;

        float x = radius * Mathf.Cos(angle);
        float z = radius * Mathf.Sin(angle);

        // Places destination on a circle of the given radius at angle t in degrees, raised by
        // height; e.g. t 90 puts it at (0, height, radius) from the centre.
        destination = center + new Vector3(x, height, z);
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);

        // Tier parameters 0, 1 and 2 give the heal amount, the drain per second and the poison
        // duration; TryParse writes 0 for any that fail.
        int.TryParse(powerup.getParamAttributeBetween(0, false), out healthAmount);
        float.TryParse(powerup.getParamAttributeBetween(1, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out drainHealthSpeed);
        float.TryParse(powerup.getParamAttributeBetween(2, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out poisonDuration);
        // Parameter 4 equal to True heals every hero; otherwise only the chosen one is healed.
        healAll = (powerup.GetCurrentTierAttribute.param4 == "True");
    }

    public void HealHero()
    {
        drainnedHealthPoint = 0;
        healing = true;
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0)
        {
            // Starts from the first hero and replaces it with a living hero who is hurt and lower
            // than the current pick, or any hurt living hero while the pick is at full HP. E.g. A
            // 100/100, B 40/80, C 60/100: B replaces the full A, and C stays out since 60 > 40, so
            // B is healed.
            lowestHPHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[0];
            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                if (getHealth(hero) < getMaxHealth(hero)||isDead(lowestHPHero))
                {
                    if (getHealth(hero) < getHealth(lowestHPHero) || getHealth(lowestHPHero) == getMaxHealth(lowestHPHero))
                    {
                        if (getHealth(hero) > 0 && !hero.MyGameObject.GetComponent<IHealth>().IsDead)
                        {
                            lowestHPHero = hero;
                        }
                    }
                }
            }

            int iconIndex = 0;
            // Finds the chosen hero's icon in the battle UI and converts the position of its HP
            // number to world space as the flight target; if no icon matches, the previous
            // position is reused.
            foreach (var heroinBattleqeueu in SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList())
            {
                if (lowestHPHero == heroinBattleqeueu.hero)
                {
                    hpbar_position = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList()[iconIndex].icon.hpNum.transform.position);
                }
                iconIndex++;
            }
        }

        // A one-second eased flight that ignores time scale, so it still finishes during slow
        // motion or pause; OnDestinationReached is called on arrival.
        iTween.MoveTo(gameObject, iTween.Hash("position", hpbar_position, "time", 1,
                                               "easetype", iTween.EaseType.easeInOutSine, "ignoretimescale", true, "oncomplete", "OnDestinationReached"));
    }

    public void OnDestinationReached()
    {
        if(healAll)
        {
            // Each hero receives the full healthAmount.
            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                ExecuteEvents.Execute<IHealth>(hero.MyGameObject, null, (x,y)=>x.OnHealed(healthAmount));
            }
        }
        else
            ExecuteEvents.Execute<IHealth>(lowestHPHero.MyGameObject, null, (x, y) => x.OnHealed(healthAmount));

        healing = false;
        transform.localScale = minScale * Vector3.one;
        // Reset to just above the ball so the drone resumes orbiting from there.
        transform.position = ballTransform.position + Vector3.up;

        // Re-reads the tier values.
        SetTier(currentTier);
    }

    protected bool isDead(Hero hero)
    {
        IHealth health = hero.MyGameObject.GetComponent<IHealth>();
        return health.IsDead;
    }

    protected float getHealth(Hero hero)
    {
        IHealth health = hero.MyGameObject.GetComponent<IHealth>();
        // Dead heroes report a huge HP, so they never compare as the lowest.
        if (health.IsDead)
            return 100000000;
        return health.CurrentHP;
    }

    protected float getMaxHealth(Hero hero)
    {
        return hero.MyGameObject.GetComponent<IHealth>().MaxHP;
    }
}

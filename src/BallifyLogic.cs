using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns living, non-boss exorcised zombies into temporary pinball balls one at a time. Each ball
/// has its own health; when it runs out or the ball's time ends, the zombie returns carrying the
/// damage the ball took.
/// </summary>
public class BallifyLogic : MonoBehaviour, IElemental
{
    /// <summary>
    /// The ballify wait in changeSingleZombie lasts this long in unscaled time, and the crush sound
    /// starts at half of it (about 0.371 s).
    /// </summary>
    public const float BALLIFY_ANIM_TIME = 0.7428571f;

    [Header("Effects")]
    public UltimateSkill_Ballify myBallifySkill;
    public GameObject fx_sword_prefab;
    public GameObject fx_ballify_smoke;

    /// <summary>
    /// Ball lifetime is baseDurationPerStack + (stacks - 1) * additionalDurationPerStack. For
    /// example, base 5, additional 1 and 3 stacks give 7 s.
    /// </summary>
    public float baseDurationPerStack;
    public float additionalDurationPerStack;

    public GameObject HPBarPrefab;

    public GameObject changeToAndFromBallFX;
    public float delayBetweenChanges;

    public float onHitElementScaling = 0.2f;
    [Range(0f, 1f)]
    public float delayDecayBetweenChanges = 0.85f;
    public float dropSwordTime = 0.3f;

    [Header("SFX")]
    public AudioClip[] sfx_onZombieTurnIntoBall_Begin_ZombiePanic;
    public AudioClip sfx_onZombieTurnIntoBall_Begin_ZombieCrush;
    public AudioClip sfx_onZombieReturnToNormal;
    private AudioSource m_Audio;

    [Serializable]
    protected class objectStacks
    {
        public GameObject obj;
        /// <summary>
        /// The exorcised effect's stack level, read when the skill is enabled and not when the
        /// zombie changes.
        /// </summary>
        public int stacks;

        public objectStacks(GameObject obje, int num)
        {
            obj = obje;
            stacks = num;
        }
    }

    [Serializable]
    public class ballHealth : IHealth, IDeath
    {
        public int hitPoint = 10;
        public int maxHitPoint = 10;
        public int damageSustained = 0;
        public int morphCollisions;

        public GameObject myBall = null;
        public GameObject myZombie;
        public float hpBarVerticalOffset = 0.75f;

        public PinballGameLogic pgl;
        public float myLifetime = 0f;

        protected int prevMaxHitPoint = 0;
        protected bool isDead = false;

        private UIZombieHpBar myHPBar;

        private Vector3 startingPosition;
        private int debugOnDeathCalls = 0;

        //When creating ballify, generate a hp field that uses the zombie's HP as a reference
        public ballHealth(GameObject ball, GameObject zombie, int startingHealth, Vector3 startPos)
        {
            myBall = ball;
            myZombie = zombie;
            hitPoint = startingHealth;
            maxHitPoint = startingHealth;

            startingPosition = startPos;
            pgl = ball.GetComponent<PinballGameLogic>();
        }

        public void transformHPBar()
        {
            if (myBall != null)
            {
                // Assumes spawnHPBar has already run; lifetimeCoroutine, the only caller here,
                // starts after it.
                myHPBar.transform.position = myBall.transform.position + Vector3.up * hpBarVerticalOffset;
            }
        }

        public void spawnHPBar(GameObject prefab)
        {
            GameObject tempHP = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, myBall.transform.position + Vector3.up * hpBarVerticalOffset, prefab.transform.rotation, SingleInstance<WorldUILogic>.Instance.UIPanel);
            myHPBar = tempHP.GetComponent<UIZombieHpBar>();
            myHPBar.bar_hp.Init(this);
        }

        public void despawnHPBar()
        {
            if(myHPBar != null)
            {
                // The bar goes back to the pool, not destroyed, so it must not be used after this
                // call.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(myHPBar.gameObject);
            }
        }

        public void returnToStartPosition()
        {
            myBall.transform.position = startingPosition;
            OnDeath();
        }

        #region IHealth implementation
        public bool IsDead
        {
            get { return isDead; }
            set { isDead = value; }
        }

        public int MaxHP
        {
            get { return maxHitPoint; }
            set
            {
                // Zero makes the current health the new maximum. A non-zero value grows current
                // health by the rise over the last value set this way, then clamps it.
                if (value == 0)
                {
                    maxHitPoint = hitPoint;
                }
                else
                {
                    maxHitPoint = value;
                    // prevMaxHitPoint starts at 0, so the first set counts its full value as a
                    // rise. With hitPoint 10, setting 12 gives 22, clamped to 12.
                    int diffMaxHPTemp = maxHitPoint - prevMaxHitPoint;
                    if (diffMaxHPTemp > 0)
                    {
                        hitPoint += diffMaxHPTemp;
                    }
                    if (hitPoint > maxHitPoint)
                    {
                        hitPoint = maxHitPoint;
                    }
                    prevMaxHitPoint = maxHitPoint;
                }
            }
        }

        public int CurrentHP
        {
            get { return hitPoint; }
            set { hitPoint = value; }
        }

        public void OnHealed(int amount)
        {
            if (isDead) return;

            hitPoint += amount;

            if (hitPoint > maxHitPoint)
            {
                hitPoint = maxHitPoint;
            }
        }

        public void Revive(float reviveHPMultiplier)
        {
            // Balls can't be revived; a dead ball only ends through OnDisappear.
            return;
        }
        #endregion

        public void OnDeath(int deadWay = 0, bool random = true)
        {
            debugOnDeathCalls++;
            // Zero health makes ballHitObject's RemoveAll drop this entry, and stops
            // lifetimeCoroutine from ending it a second time.
            hitPoint = 0;
            OnDisappear();
        }

        public void OnDisappear()
        {
            if (myBall != null)
            {
                //When ball falls out of bounds, if the object has taken any damage, make the object alive again.
                //if the object is dead, it DOESN'T matter if the object has taken any damage, the zombie is still dead

                if (!myZombie.GetComponent<IHealth>().IsDead)
                {
                    // The zombie is first reset to full health and then takes exactly the damage
                    // its ball sustained. For example, max 40 and sustained 15 should leave 25.
                    CalculatedDamageData tempDamage = new CalculatedDamageData(damageSustained, Relation.none, false, GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject);
                    myZombie.SetActive(true);
                    myZombie.GetComponent<Collider>().enabled = true;
                    ExecuteEvents.Execute<IActive>(myZombie, null, (x, y) => x.SetActive(true));

                    // y is forced to 0 so the zombie lands on the ground under the ball, not at
                    // the ball's raised height.
                    myZombie.transform.position = new Vector3(myBall.transform.position.x, 0f, myBall.transform.position.z);

                    // At least 1, so the zombie is alive when the damage is applied, even if its
                    // max was 0.
                    myZombie.GetComponent<IHealth>().CurrentHP = UnityEngine.Mathf.Max(1, maxHitPoint);
                    ExecuteEvents.Execute<IOnAppyDamage>(myZombie, null, (x, yield) => x.OnApplyDamage(tempDamage, true));
                }

                despawnHPBar();

                // Destroy is deferred to the end of the frame, so callers can still read myBall's
                // transform just after this.
                Destroy(myBall);
            }
            else //Force the zombie back alive, as well as return it to its original exorcised state
            {
                // This path runs once myBall no longer exists (Unity reports a destroyed object as
                // null). The zombie is placed far off the field before the damage is applied.
                CalculatedDamageData tempDamage = new CalculatedDamageData(100000, Relation.none, false, GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject);
                myZombie.SetActive(true);
                myZombie.GetComponent<Collider>().enabled = true;
                ExecuteEvents.Execute<IActive>(myZombie, null, (x, y) => x.SetActive(true));
                myZombie.transform.position = new Vector3(0f, 0f, 1000f);

                myZombie.GetComponent<IHealth>().CurrentHP = UnityEngine.Mathf.Max(1, maxHitPoint);
                ExecuteEvents.Execute<IOnAppyDamage>(myZombie, null, (x, yield) => x.OnApplyDamage(tempDamage, true));
            }
        }
    }

    //The exorcised stack and debuffs should be in ballify to be calculated when the skill is cast, not when the zombie is changed.
    protected List<objectStacks> zombiesExorcised;

    protected ZombieLogic[] zombieList;
    protected List<ballHealth> ballsOnField = new List<ballHealth>();
    [HideInInspector]
    public bool doneChanging = false;
    [HideInInspector]
    public bool ballsOnlyDisappearOnTimer = false;
    [HideInInspector]
    public bool ballsReceiveDamageFromEverything = false;
    [HideInInspector]
    public bool ballsExplodeOnDeath = false;
    [HideInInspector]
    public bool ballsMorphOnMultipleCollisions = false;

    [Header("Special Effects")]
    public BattleEffectName additionalEffect;
    public ElementType elementType;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;
    public LayerMask damagableLayer;
    private Collider[] colliderInRange = new Collider[50];
    public float radius;
    public bool appliesForce;
    public float forceStrength = 5000f;
    public float pinballForceMultiplier = 0.001f;
    public bool appliesExplosionForce;
    public float upwardsExplosionForceMultiplier = 2f;
    public bool knocksZombieDown;
    public float knockdownDuration;
    public GameObject explosionFX;


    [Header("Screen Shake")]
    public bool appliesShake;
    public float shakeDuration;

    //The event that lets the UI Panel know when insta-recruitment is fully available.
    public delegate void OnAllZombiesChanged();
    public static event OnAllZombiesChanged onAllZombiesChanged;

    private bool isZombieOrOtherPinball;
    private bool talentActiveAndIsProp;
    private bool talentActiveAndIsFlipper;

    private float timer = 0f;

    private BorderGroupLogic[] bglList;

    private void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
        // Rebuilt on each enable, so a cast only counts zombies that are exorcised at that moment.
        zombiesExorcised = new List<objectStacks>();

        zombieList = FindObjectsOfType<ZombieLogic>();
        foreach (ZombieLogic zl in zombieList)
        {
            if (zl.GetComponent<EffectableObject>() != null)
            {
                foreach (BattleEffect be in zl.GetComponent<IEffectable>().List)
                {
                    if (be.EffectName == BattleEffectName.exorcised && zl.GetComponent<IHealth>().CurrentHP > 0 && zl.gameObject.activeSelf && !zl.isBoss) //only exorcised zombies that are alive and on the field should transform
                    {
                        zombiesExorcised.Add(new objectStacks(zl.gameObject, be.StackLevel));
                    }
                }
            }
        }
        // The zombie array was only needed for the scan above, so it is cleared.
        zombieList = new ZombieLogic[0];

        StartCoroutine(changeZombies());

        // These are static events, so each subscription must be undone in OnDisable or a disabled
        // instance keeps receiving hits.
        PinballPhysicalLogic.OnBallHitObject += ballHitObject;
        PinballGameLogic.OnBallifyBallOutOfBounds += onBallOutOfBounds;
        FlipperPhysicalLogic.OnFlipperHitBall += flipperHitBall;
        bglList = SingleInstance<BattleController>.Instance.CurrentStage.GetComponentsInChildren<BorderGroupLogic>();

    }

    /// <summary>
    /// Counts the shared timer down in unscaled time, so the staggered changes keep their pace
    /// under slow motion. It reports true once the timer reaches zero.
    /// </summary>
    private bool CoroutineTimer()
    {
        if (timer > 0f)
        {
            timer -= Time.unscaledDeltaTime;
            return false;
        }
        return true;
    }

    public IEnumerator changeZombies()
    {
        // Each change waits one delay, and the delay shrinks by delayDecayBetweenChanges. With 0.5
        // and 0.85 the waits go 0.5, 0.425, 0.361 and so on. Once the next delay is 0.02 s or
        // less, from the 20th change on here, one change happens per frame.
        float delay = delayBetweenChanges;

        //Make sure there isn't any delay  before the first conversion starts. This is to overcome a specific sub-game bug related to removing the item very soon after activation
        yield return new WaitUntil(CoroutineTimer);

        //Randomize the order zombies are changed, so that the ally ballify talent won't use a zombie that may have been the first zombie to be used.
        CustomMethods.ShuffleList(zombiesExorcised);

        foreach (objectStacks os in zombiesExorcised)
        {
            // Not awaited, so several zombies can be mid-animation at once.
            StartCoroutine(changeSingleZombie(os));

            timer = delay;
            delay *= delayDecayBetweenChanges;

            if (delay > 0.02f)
            {
                yield return new WaitUntil(CoroutineTimer);
            }
            else
            {
                yield return null;
            }


        }

        // Set once every change has been started, not finished; single-zombie coroutines may still
        // be running.
        doneChanging = true;
        if(onAllZombiesChanged != null)
        {
            onAllZombiesChanged();
        }

    }

    private IEnumerator changeSingleZombie(objectStacks target)
    {
        // A zombie outside any ZOMBIE_BALLIFY border is skipped. If no such border exists, every
        // zombie qualifies.
        if(bglList != null)
        {
            for (int i = 0; i < bglList.Length; i++)
            {
                if (bglList[i].type == BorderGroupLogic.Type.zombie)
                {
                    if (!bglList[i].IsWithinBorder(target.obj))
                    {
                        yield break;
                    }
                }
            }
        }

        ///Start Initializing the sword animation zombie hit that plays when the zombie is the subject of ballify talent
        Vector3 startPos = target.obj.transform.position;
        // The sword starts at the prefab's own height above the zombie, then drops to just below
        // the zombie's position over dropSwordTime.
        startPos.y = fx_sword_prefab.transform.position.y;

        GameObject fx_sword = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_sword_prefab, startPos, fx_sword_prefab.transform.rotation);
        MoveToAnimation fx_sword_moveAnim = fx_sword.GetComponent<MoveToAnimation>();

        bool isSwordAnimDone = false;
        fx_sword_moveAnim.MoveTo(target.obj.transform.position + Vector3.down * 0.2f, dropSwordTime, EaseType.none, null, (GameObject go) => { isSwordAnimDone = true; }); 

        yield return new WaitUntil(()=> {return isSwordAnimDone; });


        ///Turn the zombie into a ball--------------------

        //Initialize the parameters to create the new ball object
        SpawnPinballParam param = new SpawnPinballParam()
        {
            name = "zombieBall",
            isClone = true,
            isBallifyClone = true,
            onGround = true,
            owner = GlobalGameController.Instance.CurrentPlayer.CurrentHero
        };

        //Spawn the ball object
        GameObject tempBallGo = PinballPool.Instance.Spawn(param);

        //If account limits didn't allow a new ballified object to spawn, don't do anything
        if(tempBallGo == null)
        {
            // The sword is returned here because this path leaves before the normal return further
            // down.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_sword);
            yield break;
        }

        // Tier scales the ball. For example, tier 2 gives scale ×1.3 and a spawn height of 0.5 +
        // 0.065 = 0.565. The same height is the return point used when the ball goes out of
        // bounds.
        int tier = target.obj.GetComponent<IEvolvable>().Tier;

        //----Initialize all stats and values of the new ball 

        //Create the health stat holder class, and pass to it the starting values
        ballHealth tempBH = new ballHealth(tempBallGo, target.obj, target.obj.GetComponent<IHealth>().CurrentHP, target.obj.transform.position + Vector3.up * (0.5f + 0.0325f * tier));

        //Don't give a ball to an object that is already dead.
        if(tempBH.CurrentHP > 0)
        {
            //Give the zombie temporary faint and invuln.
            ExecuteEvents.Execute<IFaintable>(target.obj, null, (x, y) => x.EnterFaint(2f));
            // The 2 s faint and invulnerability outlast the roughly 0.74 s animation, so nothing
            // can hurt or move the zombie before it is hidden.
            ExecuteEvents.Execute<CharacterAnim>(target.obj, null, (x, y) => x.OnAnimFaint(FaintAnimWay.ballify));
            ExecuteEvents.Execute<IInvulnerable>(target.obj, null, (x, y) => x.EnterInvulnerable(2f));
            // Stops the zombie's effects while it is a ball.
            ExecuteEvents.Execute<EffectableObject>(target.obj, null, (x, y) => x.SetActive(false));
            // Unscaled, so the animation matches the unscaled wait below.
            ExecuteEvents.Execute<ZombieAnimLogic>(target.obj, null, (x, y) => x.SetAnimatorUpdateMode(AnimatorUpdateMode.UnscaledTime));

            ///Animate as the zombie transforms into a ball---------------
            float animTimer = BALLIFY_ANIM_TIME;
            AudioManager.PlayAudio(m_Audio, sfx_onZombieTurnIntoBall_Begin_ZombiePanic);
            AudioManager.PlayAudio(m_Audio, sfx_onZombieTurnIntoBall_Begin_ZombieCrush, false, animTimer / 2);
            bool spawnedBallifyFx = false;
            yield return new WaitUntil(() => 
            {
                if(animTimer > 0f)
                {
                    animTimer -= Time.unscaledDeltaTime;
                    // The change FX is spawned once, in the last 0.1 s of the animation.
                    if(animTimer < 0.1f)
                    {
                        if(spawnedBallifyFx == false)
                        {
                            spawnedBallifyFx = true;
                            Vector3 v3 = target.obj.transform.position;
                            v3.y++;
                            v3.z += 0.5f;
                            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, v3);
                        }
                    }
                    return false;
                }
                return true;
            });
            //------------


            //After animation, destroy the zombie gameObject by setting the parent to be inactive
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_ballify_smoke, target.obj.transform.position + Vector3.up, fx_ballify_smoke.transform.rotation);
            // The zombie's transform stays readable while it is inactive; the ball placement below
            // relies on that.
            target.obj.SetActive(false);

            //Using the zombie level to scale the ball size and spawn position.
            tempBallGo.transform.localScale = tempBallGo.transform.localScale * (1 + 0.15f * tier);
            tempBallGo.transform.position = new Vector3(target.obj.transform.position.x, 0f, target.obj.transform.position.z) + Vector3.up * (0.5f + 0.0325f * tier); //Raise the ball depending on the zombie level to ensure it won't collide on spawn

            //Create a new HP bar to show the current zombie's ball's hp.
            tempBH.spawnHPBar(HPBarPrefab);

            //Start Coroutine for lifetime
            StartCoroutine(lifetimeCoroutine(tempBH, baseDurationPerStack + ((target.stacks - 1) * additionalDurationPerStack)));

            //Finish up by adding the ball object to the class list  the prefab to control it.
            ballsOnField.Add(tempBH);

            // The sword is held until the ball is fully set up, and then pooled.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_sword);
        }
        else
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_sword);
            Destroy(tempBallGo);
        }
    }

    private void OnDisable()
    {
        PinballPhysicalLogic.OnBallHitObject -= ballHitObject;
        PinballGameLogic.OnBallifyBallOutOfBounds -= onBallOutOfBounds;
        FlipperPhysicalLogic.OnFlipperHitBall -= flipperHitBall;
    }

    protected void flipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        foreach (ballHealth bh in ballsOnField)
        {
            // The hitPoint > 0 check keeps already-dead balls from being hit again. A flipper kill
            // never explodes, and its entry stays listed until the next ballHitObject RemoveAll.
            if (bh.myBall == ball.gameObject && bh.hitPoint > 0)
            {
                int hpLoss = 0;
                if(myBallifySkill != null)
                {
                    // Rounded up, so 2.1 damage costs 3 health, and any positive damage costs at
                    // least 1.
                    hpLoss = UnityEngine.Mathf.CeilToInt(myBallifySkill.CalculatedDamageOnHit);
                }
                else //if somehow we found that the ballify skill is not assigned via inspector, fall back onto the old way to calculate this
                {
                    hpLoss = UnityEngine.Mathf.CeilToInt(onHitElementScaling * GlobalGameController.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue);
                }

                bh.hitPoint -= hpLoss;

                bh.damageSustained += hpLoss;

                if(bh.hitPoint <= 0)
                {
                    if (!ballsOnlyDisappearOnTimer)
                    {
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
                        bh.OnDeath();
                    }
                }
            }
        }
    }

    protected void ballHitObject(GameObject sender, GameObject target)
    {

        // These two flags are fields, but they are recomputed for each ball before use.
        foreach (ballHealth bh in ballsOnField)
        {
            //Make the collided zombie turn on its hp bar
            isZombieOrOtherPinball = (bh.myBall == sender && (target.GetComponent<ZombieLogic>() != null || target.GetComponent<PinballPhysicalLogic>() != null));

            //Make props hp bars turn on if the talent is acquired.
            talentActiveAndIsProp = (ballsReceiveDamageFromEverything == true && bh.myBall == sender && (target.GetComponent<DamagablePropLogic>() != null || target.GetComponent<DamagableStaticPropLogic>() != null));


            ///lose hp on zombie collision--------
            if (bh.hitPoint > 0)
            {
                if (isZombieOrOtherPinball || talentActiveAndIsProp)
                {
                    if(ballsMorphOnMultipleCollisions == true && isZombieOrOtherPinball == true)
                    {
                        bh.morphCollisions++;
                        // Every 10 zombie or ball collisions, the ball grows: scale and mass
                        // ×1.15, plus 2.5 s of lifetime. From a scale of 1.3 the new scale is
                        // 1.495 and the ball rises about 0.25 so it clears the floor.
                        if(bh.morphCollisions >= 10)
                        {
                            bh.morphCollisions = 0;
                            bh.myBall.transform.localScale = bh.myBall.transform.localScale * 1.15f;
                            bh.myBall.transform.position += Vector3.up * (bh.myBall.transform.localScale.y - 1) / 2;
                            bh.myBall.GetComponent<Rigidbody>().mass *= 1.15f;
                            bh.hpBarVerticalOffset += (bh.myBall.transform.localScale.y - 1) / 4;
                            bh.myLifetime += 2.5f;
                        }
                    }

                    int hpLoss = 0;
                    if (myBallifySkill != null)
                    {
                        hpLoss = Mathf.CeilToInt(myBallifySkill.CalculatedDamageOnHit);
                    }
                    else //if somehow we found that the ballify skill is not assigned via inspector, fall back onto the old way to calculate this
                    {
                        hpLoss = UnityEngine.Mathf.CeilToInt(onHitElementScaling * GlobalGameController.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue);
                    }

                    bh.hitPoint -= hpLoss;

                    bh.damageSustained += hpLoss;

                    //When a zombie's hp reaches 0 after being hit:
                    //trigger particle, destroy the ball object
                    if (bh.hitPoint <= 0)
                    {
                        if(ballsOnlyDisappearOnTimer == false)
                        {
                            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
                            if(ballsExplodeOnDeath)
                            {
                                // The position is copied before OnDeath destroys the ball. The
                                // explosion then runs on this component, not on the ball.
                                StartCoroutine(explode(bh.myBall.transform.position));
                            }
                            bh.OnDeath();         
                        }
                    }
                }
            }
        }

        //remove the hp field from the list after destruction
        if(ballsOnlyDisappearOnTimer == false)
        {
            // Removal happens after the loop because removing from the list inside its foreach
            // would throw. With timer-only balls, entries stay until their time runs out.
            ballsOnField.RemoveAll((bh) => { return bh.hitPoint <= 0; });
        }
    }

    private void ballObjOutOfTime(ballHealth bh)
    {
        if (bh.myBall != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_onZombieReturnToNormal);
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
        }
        
        bh.OnDeath();
        // Safe to remove here because this is called from a coroutine, not from inside a loop over
        // ballsOnField.
        ballsOnField.Remove(bh);
    }

    protected void onBallOutOfBounds(PinballGameLogic pgl)
    {
        foreach (ballHealth bh in ballsOnField)
        {
            if (bh.pgl == pgl)
            {
                // OnDeath destroys the ball, but only at the end of the frame, so the FX below
                // still finds it at its start position.
                bh.returnToStartPosition();
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(changeToAndFromBallFX, bh.myBall.transform.position);
            }
        }
    }

    //Coroutine for how long a ball object stays in the field
    public IEnumerator lifetimeCoroutine(ballHealth bh, float startLifetime)
    {
        bh.myLifetime = startLifetime;

        while(bh != null && bh.myLifetime > 0f)
        {
            // Scaled time, unlike the unscaled change animation, so lifetime pauses with the
            // game's time scale.
            bh.myLifetime -= Time.deltaTime;
            bh.transformHPBar();
            yield return null;
        }

        if(bh != null)
        {
            // A ball that hit zero health on a hit was already ended there. Timer-only balls are
            // ended here regardless of health, unless their ball is already gone.
            if (bh.CurrentHP > 0 || (ballsOnlyDisappearOnTimer == true && bh.myBall != null))
            {
                ballObjOutOfTime(bh);
            }
        }
    }

    //Method for the zombie exploding after its ball dies
    private IEnumerator explode(Vector3 position)
    {
        Instantiate(explosionFX, position, Quaternion.identity);
        // At most 50 colliders are handled; any beyond that are ignored.
        Collider[] localColliders = new Collider[colliderInRange.Length];
        int colliderCount = Physics.OverlapSphereNonAlloc(position, radius, localColliders, damagableLayer);
        for (int i = 0; i < colliderCount; i++)
        {
            Collider col = localColliders[i];
            Rigidbody tempRigidBody = null;
            if (col != null)
            {
                tempRigidBody = col.GetComponent<Rigidbody>();
                // The plain push and the explosion force exclude each other, and explosion force
                // takes precedence. ZombiePropLogic objects are never pushed.
                if (appliesForce == true && appliesExplosionForce == false)
                {
                    Vector3 force = col.transform.position - position;
                    force.Normalize();
                    if (tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null)
                    {
                        applyForce(tempRigidBody, force);
                    }
                }

                if (appliesExplosionForce == true && tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null)
                {
                    applyExplosionForce(tempRigidBody, position);
                }

                // Knockdown only applies without explosion force, because applyExplosionForce
                // already blows targets into the air.
                if(knocksZombieDown && appliesExplosionForce == false)
                {
                    ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random));
                }

                if (ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject) && additionalEffect != BattleEffectName.none)
                {
                    BattleEffect eff = BattleEffectPool.Instance.Get(additionalEffect, effectParam, null);
                    if (eff != null)
                    {
                        ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => x.Add(eff, false));
                    }
                }

                if (ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject))
                {
                    ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x, y) => x.OnAffectedByExplosion(gameObject));
                }
                
                // Every collider in range takes the skill's explosion damage, whatever other flags
                // are set.
                CalculatedDamageData damageData = new CalculatedDamageData(myBallifySkill.CalculatedExplosionDamage, Relation.none, false, myBallifySkill.GetOwner().MyGameObject);
                ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
            }
            // One collider per frame, so objects destroyed meanwhile are caught by the null check.
            yield return null;
        }
    }

    //Force to apply to objects near the explosion.
    public void applyForce(Rigidbody rb, Vector3 force)
    {
        if(rb.GetComponent<PinballPhysicalLogic>() != null)
        {
            // Pinballs get a scaled push. With the defaults, 5000 × 0.001 = 5.
            rb.AddForce(force * forceStrength * pinballForceMultiplier, ForceMode.Impulse);
        }
        else
        {
            rb.AddForce(force * forceStrength, ForceMode.Impulse);
        }
    }

    public void applyExplosionForce(Rigidbody rb, Vector3 position)
    {
        ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x, y) => x.BlowIntoAir(knockdownDuration));
        if (rb.GetComponent<PinballPhysicalLogic>() != null)
        {
            rb.AddExplosionForce(forceStrength * pinballForceMultiplier, position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse);
        }
        else
        {
            rb.AddExplosionForce(forceStrength, position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse);
        }
    }

    public ElementType GetElement()
    {
        return elementType;
    }

    public void SetElement(ElementType element)
    {
        elementType = element;
    }
}

/*
 * Marks enemies for a delayed teleport and then moves them. Marks come from a trigger collider
 * that follows the ball and from direct ball hits, and each mark gets a beacon and a color change;
 * the first mark of a batch starts timerCoroutine. After calculatedTeleportDuration, teleportAll
 * runs one teleport per still-valid mark, and shrinkAndGrow handles each enemy's scale and height.
 * Each teleported enemy is moved to the ballBeacon_Hole spot, then damaged. The batch state is
 * shared and cleared by teleportAll, and new marks are refused while isTeleporting is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_TeleportBeacon : BallModifier {
    [Header ("FX")]
    public GameObject TeleportFX;//fx for the player that teleport
    public GameObject ZombieTeleportBeacon;//prefab target for Zombie
    public Vector3 zombieBeaconOffset;//target beacon that get attached to zombie's pos
    public GameObject BallTeleportBeacon_Hole;//BallTeleportBeacon_Hole is the prefab to mark player's location. player's location not random.
    public Vector3 ballBeaconOffset_Hole;//teleport location offset for target fx
    public EffectableObjectColorMod zombieColorModWhenTeleporting;//zombie's color when it getting ready to teleport
    public GameObject aoeFXPrefab;//aoe fx on ball

    //sound fx
    [Header ("Audio")]
    public AudioClip audio_mark;
    public AudioClip audio_shrink;
    public AudioClip audio_grow;
    public AudioClip audio_restored;
    [Header ("Level 1-5")]
    public teleportMechanic TeleportMechanic;
    public float baseTeleportDuration;
    public float teleportDurationPerLevel = 0;
    protected float baseCooldownPerZombie;
    protected float cooldownPerZombiePerLevel = 0;
    public float teleportationDelay;
    public bool attemptSmoothTeleportation = false;
    public float shrinkTime;
    public float limboTime;
    public float growTime;
    public float baseDamageToAll = 0;
    public float damageToAllPerLevel = 0;
    public float baseAdditionalDamagePerZombie = 0;
    public float additionalDamagerPerZombiePerLevel = 0;
    public bool disableZombieCollidersWhenTeleporting = false;
    public bool hasAOECollider = false;
    public float baseAOERadius = 0;
    public float AOERadiusPerLevel = 0;
    public float maxZTeleportationDestination;

    [Header ("Level 3-5")]
    public float baseSlow = 0;
    public float slowPerLevel = 0;
    protected CharacterAttributeModifier attributeModifierData;
    protected AttributeModifier attributeModifier;

    [Header ("Level 5")]
    public bool dealsAdditionalDamage = false;
    public float teleportDamage = 0;
    public bool markAdditionalZombie = false;
    public bool requiresDirectHitForAdditionalMark;

    protected float calculatedDamageToAll = 0;
    protected float calculatedAdditionalDamagePerZombie = 0;
    protected float calculatedTeleportDuration;
    /// <summary>
    /// The cap on marks per batch is built from these values in the Level setter; they are never
    /// read as counts on their own.
    /// </summary>
    protected float baseTeleportCount = 1000;
    protected float teleportCountPerLevel = 1000;
    protected float baseBonusCount = 1000;
    protected float bonusCountperLevel = 1000;
    protected float calculatedCooldownPerZombie;
    protected float calculatedTeleportCount;
    protected float calculatedAOERadius;
    /// <summary>
    /// Maps each marked enemy to a time stamp, set by addTarget to the mark time plus
    /// calculatedTeleportDuration; its Count also feeds the damage formula.
    /// </summary>
    protected Dictionary<GameObject, float> zombieTimePairs;
    /// <summary>
    /// Beacons spawned during the current batch, parented to their enemies until teleportAll
    /// detaches them and returns them to the pool.
    /// </summary>
    protected List<GameObject> beaconList;
    /// <summary>
    /// True from the start of timerCoroutine until the grow phase ends, so a batch starts only one
    /// timer.
    /// </summary>
    protected bool timerIsRunning = false;
    /// <summary>
    /// Blocks applyTeleportMark for the whole teleport batch, so no new marks are added while the
    /// dictionary is walked and cleared.
    /// </summary>
    protected bool isTeleporting = false;
    protected float timer = 0;
    /// <summary>
    /// Number of marks in the current batch, compared against calculatedTeleportCount in addTarget;
    /// it is reset to 0 only after a batch or on disable.
    /// </summary>
    protected int currentTeleportCount = 0;
    protected GameObject ballBeacon_Hole;
    protected SphereCollider mySphereCollider = null;
    protected GameObject aoeFXInstance = null;

    //sound fx
    private bool playingShrink = false;
    /// <summary>
    /// These flags make each sound play once per batch even though teleport runs once per enemy;
    /// timerCoroutine and OnDisable reset them.
    /// </summary>
    private bool playingGrow = false;
    private bool playingRestored = false;

    public float CalculatedTeleportDuration {
        get {
            return calculatedTeleportDuration;
        }
    }

    /// <summary>
    /// Bonus damage added on level 5 when dealsAdditionalDamage is set, scaled by the owner's
    /// current Damage attribute.
    /// </summary>
    protected float calculatedTeleportDamage {
        get {
            return teleportDamage * owner.GetAttribute ((int) CharacterAttributeName.Damage).CurrentValue;
        }
    }

    /// <summary>
    /// Damage grows with the number of marked enemies and is truncated to int: with
    /// calculatedDamageToAll 10, per-enemy 2, zombies 3 and owner Damage 1.5, the result is (10 + 2
    /// * 2) * 1.5 = 21.
    /// </summary>
    protected int calculateDamage (int zombies) {
        return (int) ((calculatedDamageToAll + calculatedAdditionalDamagePerZombie * (zombies - 1)) * owner.GetAttribute ((int) CharacterAttributeName.Damage).CurrentValue);
    }

    protected override void Awake () {
        base.Awake ();
        zombieTimePairs = new Dictionary<GameObject, float> ();
        beaconList = new List<GameObject> ();
    }

    /// <summary>
    /// Subscribing here lets OnDamagableDied drop enemies from the batch when they die, and the AOE
    /// visual follows hasAOECollider.
    /// </summary>
    protected override void OnEnable () {
        base.OnEnable ();
        DamagableLogic.OnDamagableObjectDie += OnDamagableDied;
        if (hasAOECollider) {
            if (aoeFXInstance != null) {
                aoeFXInstance.SetActive (true);
            }
        } else {
            if (aoeFXInstance != null) {
                aoeFXInstance.SetActive (false);
            }
        }
    }

    /// <summary>
    /// Undoes a batch that is still in progress: the death event is unsubscribed, coroutines on
    /// this object stop, tracked enemies get their collider, color and slow back, and beacons
    /// return to the pool.
    /// </summary>
    protected override void OnDisable () {
        base.OnDisable ();
        DamagableLogic.OnDamagableObjectDie -= OnDamagableDied;
        // Only coroutines started on this object stop; shrinkAndGrow and restoreRadius run on
        // BattleController and keep going.
        StopAllCoroutines ();
        restoreAllZombies ();
        timerIsRunning = false;
        isTeleporting = false;
        currentTeleportCount = 0;

        playingGrow = false;
        playingShrink = false;
        playingRestored = false;
        zombieTimePairs.Clear ();
        foreach (GameObject obj in beaconList) {
            if (obj != null) {
                BattleController.Instance.gameObjectPool.AddObjectToPool (obj);
            }
        }
        if (ballBeacon_Hole != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool (ballBeacon_Hole);
        }

        if (aoeFXInstance != null) {
            aoeFXInstance.SetActive (false);
        }

    }

    public override int Level {
        get {
            return base.Level;
        }
        // All stats use (value - 1) steps from level 1, so the base fields are the level 1 values.
        set {
            base.Level = value;
            calculatedTeleportDuration = baseTeleportDuration + teleportDurationPerLevel * (value - 1);
            calculatedCooldownPerZombie = baseCooldownPerZombie + cooldownPerZombiePerLevel * (value - 1);
            // The cap is reset to 1000 on every set, so the level 3 bonus below is never added
            // twice.
            calculatedTeleportCount = 1000;
            calculatedDamageToAll = baseDamageToAll + damageToAllPerLevel * (value - 1);
            calculatedAdditionalDamagePerZombie = baseAdditionalDamagePerZombie + additionalDamagerPerZombiePerLevel * (value - 1);
            if (hasAOECollider) {
                setAOECollider ();
            }
            // Level 3 example: 1000 + 1000 + 1000 * 0 = 2000 marks allowed; level 5 gives 4000.
            // The slow modifier data is created here, and applyModifier needs it.
            if (value >= 3) {
                calculatedTeleportCount += baseBonusCount + bonusCountperLevel * (value - 3);
                attributeModifierData = new CharacterAttributeModifier (CharacterAttributeName.MovementSpeed, baseSlow + slowPerLevel * (value - 3), AttributeModifierAlgorithmType.LinearMultiplication);
            }
        }
    }

    /// <summary>
    /// Needs a SphereCollider on this object. The FX instance is created once and left inactive;
    /// Update shows it and moves it.
    /// </summary>
    void setAOECollider () {
        if (mySphereCollider == null) mySphereCollider = GetComponent<SphereCollider> ();
        mySphereCollider.enabled = true;
        // With base 2, 0.5 per level and Level 3, the radius is 2 + 0.5 * 2 = 3, and the FX is
        // scaled uniformly to 3.
        mySphereCollider.radius = baseAOERadius + AOERadiusPerLevel * (Level - 1);

        if (aoeFXInstance == null) {
            aoeFXInstance = Instantiate (aoeFXPrefab);
        }
        aoeFXInstance.transform.localScale = Vector3.one * mySphereCollider.radius;
        aoeFXInstance.SetActive (false);

    }

    /// <summary>
    /// Keeps the modifier and its trigger collider on the ball every frame, so OnTriggerEnter fires
    /// for enemies the ball passes near.
    /// </summary>
    protected override void Update () {
        base.Update ();
        transform.position = MyBall.transform.position;
        if (hasAOECollider) {
            if (aoeFXInstance != null) {
                aoeFXInstance.SetActive (true);
                aoeFXInstance.transform.position = MyBall.transform.position;
            }
        }
    }
    /// <summary>
    /// Near-miss marking: only activated enemies that are not underground, crawling, fallen,
    /// airborne or a boss get marked, and they first get a short level 1 hit recovery.
    /// </summary>
    void OnTriggerEnter (Collider other) {
        if (CustomMethods.HasLayer (other.gameObject, hitLayer.value)) {
            ZombieLogic zombieLogic = other.GetComponent<ZombieLogic> ();
            if (zombieLogic != null && zombieLogic.IsActivated && !zombieLogic.IsUnderground && !zombieLogic.isCrawling && !zombieLogic.IsFallDown && !zombieLogic.isInTheAir && !zombieLogic.isBoss) {
                ExecuteEvents.Execute<IFaintable> (other.gameObject, null, (x, y) => x.EnterHitRecovery (1, HitDegree.mid, HitAnimWay.normal));
                applyTeleportMark (other.gameObject);
            }
        }
    }

    /// <summary>
    /// Direct hits mark the target with no state checks beyond the layer test in applyTeleportMark.
    /// </summary>
    public override void HitTarget (GameObject target) {
        base.HitTarget (target);
        applyTeleportMark (target);
    }

    /// <summary>
    /// Marks one target and, on level 5 with markAdditionalZombie, also a random living enemy. The
    /// marking steps are the same for both.
    /// </summary>
    public void applyTeleportMark (GameObject target) {

        // While a batch is teleporting, no marks are added; such hits only get the base HitTarget
        // effect.
        if ((!isTeleporting && CustomMethods.HasLayer (target, hitLayer.value))) {
            if (addTarget (target)) {
                // The count comes from the dictionary, so enemies removed on death free up room
                // under the cap.
                currentTeleportCount = zombieTimePairs.Count;
                ExecuteEvents.Execute<IChangeColorMod> (target, null, (x, y) => x.PushColorChange (zombieColorModWhenTeleporting));
                GameObject beacon = BattleController.Instance.gameObjectPool.Spawn (ZombieTeleportBeacon, target.transform.position + zombieBeaconOffset, Quaternion.identity);
                // Parenting makes the beacon ride with the enemy until teleportAll detaches it.
                beacon.transform.SetParent (target.transform);
                beacon.transform.localPosition = zombieBeaconOffset;
                beaconList.Add (beacon);
                playAudio (audio_mark);

                // Only the first mark of a batch starts the timer; later marks join the same
                // countdown.
                if (!timerIsRunning) {
                    StartCoroutine (timerCoroutine ());
                }

                // The slow is only applied when addTarget accepted the target, so an enemy marked
                // twice is not slowed twice by this line.
                if (Level >= 3) applyModifier (target.GetComponent<ZombieLogic> ().ZombieInstance.GetAttribute ((int) attributeModifierData.attributeName));
            }
            //if level 5 and we can mark extra zombies
            if (Level >= 5 && markAdditionalZombie) {
                // && binds tighter than ||, so this reads as a direct shot being needed only when
                // requiresDirectHitForAdditionalMark is set.
                if (requiresDirectHitForAdditionalMark && MyBall.IsDirectShoot || !requiresDirectHitForAdditionalMark) {
                    //mark an extra zombie that we didn't hit, but don't affect the limits imposed above
                    target = BattleController.Instance.CurrentStage.alivedZombies[UnityEngine.Random.Range (0, BattleController.Instance.CurrentStage.alivedZombies.Count)];
                    {
                        // The random pick goes through the same layer test and cap as a normal
                        // mark; an already marked pick only has its time refreshed.
                        if (CustomMethods.HasLayer (target, hitLayer.value) && addTarget (target)) {
                            currentTeleportCount = zombieTimePairs.Count;
                            ExecuteEvents.Execute<IChangeColorMod> (target, null, (x, y) => x.PushColorChange (zombieColorModWhenTeleporting));
                            GameObject beacon = BattleController.Instance.gameObjectPool.Spawn (ZombieTeleportBeacon, target.transform.position + zombieBeaconOffset, Quaternion.identity);
                            beacon.transform.SetParent (target.transform);
                            beacon.transform.localPosition = zombieBeaconOffset;
                            beaconList.Add (beacon);
                            playAudio (audio_mark);

                            if (!timerIsRunning) {
                                StartCoroutine (timerCoroutine ());
                            }
                            if (Level >= 3) applyModifier (target.GetComponent<ZombieLogic> ().ZombieInstance.GetAttribute ((int) attributeModifierData.attributeName));
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the spawned hole in ballBeacon_Hole, which teleportTarget later reads as the
    /// destination.
    /// </summary>
    public void spawnBallBeaconHole (Vector3 position, float lifetime, float smalltime, float smallSize) {
        ballBeacon_Hole = BattleController.Instance.gameObjectPool.Spawn (BallTeleportBeacon_Hole, position);
        ballBeacon_Hole.GetComponent<TeleportBeaconFxHandler> ().setLifetime (lifetime, smalltime, smallSize);
    }

    /// <summary>
    /// Prefers an unlocked stage point where enemies can attack, chosen uniformly. Without a stage
    /// area or any such point, it falls back to a random point in the main zone, limited by
    /// maxZTeleportationDestination.
    /// </summary>
    public Vector3 getRandomLocation () {
        if (BattleController.Instance.CurrentStage.MyStageArea != null) {
            //first, let's try to get a coordinate where the enemy can attack, is enabled and is not locked
            List<StageCoordinatePoint> list = BattleController.Instance.CurrentStage.MyStageArea.pointList.FindAll (coordMatch => coordMatch.HasMode (StageModeMask.enemyCanAttack) && coordMatch.isUnlocked);
            //One backup -> this should return a random location from the list
            if (list.Count > 0) {
                Debug.Log ("Teleport Beacon choosing a random teleportation point in StageCoordinatePoint with mask: enemyCanAttack");
                return list[Random.Range (0, list.Count)].position;
            }
        }
        //Last resort, return a random point inside the stage's main zone
        Debug.Log ("Teleport Beacon using fallback option due to no StageCoordinatePoint with mask: enemyCanAttack");
        return Rect2D.GetRandomLocation (BattleController.Instance.CurrentStage.MainZone, 5, maxZTeleportationDestination);
    }

    /// <summary>
    /// Runs one batch. It waits out the mark delay, starts teleportAll, then spawns and tracks the
    /// hole at the ball for the teleportToBall mode. Later it frees the timer and finally resets
    /// the audio flags.
    /// </summary>
    protected IEnumerator timerCoroutine () {
        timerIsRunning = true;

        if (TeleportMechanic == teleportMechanic.teleportToRandomLocation) {
            // Lifetime covers the whole wait plus limbo, grow and two delays. Example: duration 2,
            // limbo 0.5, grow 0.5, delay 0.25 gives a lifetime of 3.5 and a small time of 2.5.
            spawnBallBeaconHole (getRandomLocation () + ballBeaconOffset_Hole, calculatedTeleportDuration + limboTime + growTime + teleportationDelay * 2, calculatedTeleportDuration + limboTime, 3);
        }
        yield return new WaitForSeconds (calculatedTeleportDuration);
        // teleportAll runs on its own, so the shrink wait here runs alongside each enemy's shrink.
        StartCoroutine (teleportAll ());
        yield return new WaitForSeconds (shrinkTime);

        GameObject teleportFXRef = null;

        // In teleportToBall mode the hole is spawned only after the shrink phase, at the ball's
        // position at that moment.
        if (TeleportMechanic == teleportMechanic.teleportToBall) {
            spawnBallBeaconHole (MyBall.transform.position + ballBeaconOffset_Hole, limboTime + growTime + teleportationDelay * 2, limboTime, 3);
            teleportFXRef = BattleController.Instance.gameObjectPool.Spawn (TeleportFX, MyBall.transform.position);
        }

        float timer = 0;
        // During limbo the hole follows the ball each frame, so enemies are placed where the ball
        // is when limbo ends.
        while (timer < limboTime) {
            timer += Time.deltaTime;
            if (TeleportMechanic == teleportMechanic.teleportToBall) {
                ballBeacon_Hole.transform.position = MyBall.transform.position + ballBeaconOffset_Hole;
                if (teleportFXRef != null) {
                    teleportFXRef.transform.position = MyBall.transform.position;
                }
            }
            yield return null;
        }
        yield return new WaitForSeconds (growTime);
        // A new batch can start from here on, even if the last enemies are still finishing their
        // grow and damage.
        timerIsRunning = false;
        // The audio flags stay set for another half mark delay, so sounds from the ending batch
        // are not replayed.
        yield return new WaitForSeconds (calculatedTeleportDuration / 2);
        playingGrow = false;
        playingShrink = false;
        playingRestored = false;

    }

    protected IEnumerator ballBeaconHolePositionCoroutine () {
        float timer = 0;
        float totalTime = calculatedTeleportDuration;
        while (timer < totalTime) {
            ballBeacon_Hole.transform.position = MyBall.transform.position + ballBeaconOffset_Hole;
            timer += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Returns true only for a new target under the cap. An already marked target has its time
    /// rewritten to Time.time plus calculatedTeleportDuration and returns false, so it gets no
    /// second beacon, color or slow.
    /// </summary>
    protected bool addTarget (GameObject target) {
        if (calculatedTeleportCount > currentTeleportCount) {
            if (zombieTimePairs.ContainsKey (target)) {
                zombieTimePairs[target] = Time.time + calculatedTeleportDuration;
                return false;
            } else {
                zombieTimePairs.Add (target, Time.time + calculatedTeleportDuration);
                return true;
            }

        } else {
            return false;
        }

    }

    protected void teleportTarget (GameObject target) {
        // Lands within 0.25 of the hole on x and z at ground height. z is capped at 5 units below
        // the ship: with the ship at z 10 and the hole at z 7, z becomes 5.
        target.transform.position = new Vector3 (ballBeacon_Hole.transform.position.x - 0.25f + Random.Range (0, 0.5f), 0, Mathf.Clamp (ballBeacon_Hole.transform.position.z - 0.25f + Random.Range (0, 0.5f), -99999, -5 + BattleController.Instance.Ship.transform.position.z));
    }

    /// <summary>
    /// Unity's null check also treats destroyed objects as null, so removed enemies count as dead.
    /// </summary>
    protected bool isTargetDead (GameObject target) {
        if (target != null) {
            return target.GetComponent<IHealth> ().IsDead;
        } else {
            return true; // if we don't have a target, return true
        }
    }

    /// <summary>
    /// One enemy's teleport. It faints and shrinks the enemy, waits shrink plus limbo, then moves
    /// it to the hole and waits grow. It then deals damage and removes the mark color. Sounds play
    /// once per batch through the shared flags.
    /// </summary>
    protected IEnumerator teleport (GameObject target) {
        IHealth health = target.GetComponent<IHealth> ();
        Collider targetCollider = target.GetComponent<Collider> ();
        // Taken now: teleportAll's single wait can end before the three waits below and clear the
        // dictionary.
        int zombies = zombieTimePairs.Count;
        if (!health.IsDead) {
            // Hit recovery and faint both last the whole shrink, limbo and grow time, so the enemy
            // cannot act while it is small or hidden.
            ExecuteEvents.Execute<IFaintable> (target, null, (x, y) => x.EnterHitRecovery (shrinkTime + limboTime + growTime));
            ExecuteEvents.Execute<IFaintable> (target, null, (x, y) => x.EnterFaint (shrinkTime + limboTime + growTime));
            if (disableZombieCollidersWhenTeleporting) {
                targetCollider.enabled = false;
            }
            // Started on BattleController so the scale restore finishes even if this modifier is
            // disabled mid-batch.
            BattleController.Instance.StartCoroutine (shrinkAndGrow (target, shrinkTime, limboTime, growTime));
        }
        if (!playingShrink) {
            playingShrink = true;
            playAudio (audio_shrink);
        }
        yield return new UnityEngine.WaitForSeconds (shrinkTime);
        yield return new UnityEngine.WaitForSeconds (limboTime);
        if (!playingGrow) {
            playingGrow = true;
            playAudio (audio_grow);
        }
        // Dead enemies are not moved, but the waits and collider restore above and below still
        // run.
        if (!health.IsDead) {
            teleportTarget (target);
        }
        // If the collider is not a CapsuleCollider, the cast gives null and restoreRadius does
        // nothing.
        if (attemptSmoothTeleportation) {
            BattleController.Instance.StartCoroutine (restoreRadius (targetCollider as CapsuleCollider));
        }
        yield return new UnityEngine.WaitForSeconds (growTime);
        if (!playingRestored) {
            playingRestored = true;
            playAudio (audio_restored);
        }
        if (disableZombieCollidersWhenTeleporting) {
            targetCollider.enabled = true;
        }
        // Damage uses the dictionary count taken when this teleport started, so enemies that died
        // since marking lower it.
        if (!health.IsDead) {
            CalculatedDamageData damageData = new CalculatedDamageData ();
            if (Level >= 5 && dealsAdditionalDamage) {
                // Level 5 example: teleport damage 5 and owner Damage 2 give 10, added to
                // calculateDamage's result and truncated.
                damageData.damage = (int) (calculatedTeleportDamage + calculateDamage (zombies));
            } else {
                damageData.damage = calculateDamage (zombies);
            }

            damageData.source = owner.MyGameObject;
            ExecuteEvents.Execute<IOnAppyDamage> (target, null, (x, y) => x.OnApplyDamage (damageData, true));
            ExecuteEvents.Execute<IChangeColorMod> (target, null, (x, y) => x.RemoveColorChange (zombieColorModWhenTeleporting.name));
        }
    }

    /// <summary>
    /// Scales the enemy to zero over shrinkTime and lowers it to y = -1. After the delay it puts it
    /// back at y = 0 and scales it up to its initial scale over growTime.
    /// </summary>
    protected IEnumerator shrinkAndGrow (GameObject obj, float shrinkTime, float delay, float growTime) {
        float timer = 0f;
        Vector3 normalScale = obj.transform.localScale;
        BattleController.Instance.gameObjectPool.Spawn (TeleportFX, obj.transform.position);
        // The shrink ends early if this modifier's object is deactivated. The enemy still goes
        // below ground and then straight to the grow phase.
        while (timer < shrinkTime && gameObject.activeSelf) {
            obj.transform.localScale = Vector3.Lerp (normalScale, Vector3.zero, timer / shrinkTime);
            timer += Time.deltaTime;
            yield return null;
        }
        obj.transform.position = new Vector3 (obj.transform.position.x, -1, obj.transform.position.z);
        if (gameObject.activeSelf) {
            // The extra 0.1 s puts this after teleport's move at shrinkTime plus limboTime, so the
            // second FX and the y reset use the new x and z.
            yield return new WaitForSeconds (delay + 0.1f);
        }

        timer = 0f;
        // ZombieLogic's initial scale is preferred over the scale seen at the start, so a shrink
        // that was cut short does not become the new size.
        Vector3 initScaleValue = normalScale;
        ZombieLogic tempZL = obj.GetComponent<ZombieLogic> ();
        if (tempZL != null) {
            initScaleValue = tempZL.getInitScale ();
        }

        obj.transform.position = new Vector3 (obj.transform.position.x, 0, obj.transform.position.z);
        BattleController.Instance.gameObjectPool.Spawn (TeleportFX, obj.transform.position);
        while (timer < growTime) {
            obj.transform.localScale = Vector3.Lerp (Vector3.zero, initScaleValue, timer / growTime);
            timer += Time.deltaTime;
            yield return null;
        }
        // The slow ends here, when the enemy has fully grown back.
        if (Level >= 3) removeModifier (obj.GetComponent<ZombieLogic> ().ZombieInstance.GetAttribute ((int) attributeModifierData.attributeName));
        // The lerp stops just short of 1, so the exact scale is set last.
        obj.transform.localScale = initScaleValue;
    }

    /// <summary>
    /// Brings the capsule radius from zero back to its size over 0.5 s, so a moved enemy does not
    /// push strongly against neighbours at once. At 0.25 s the radius is half its original value.
    /// </summary>
    protected IEnumerator restoreRadius (CapsuleCollider cc) {
        if (cc != null) {
            float origRadius = cc.radius;
            cc.radius = 0;
            float colliderTimer = 0;
            while (colliderTimer < 0.5f) {
                cc.radius = Mathf.Lerp (0, origRadius, colliderTimer / 0.5f);
                colliderTimer += Time.deltaTime;
                yield return null;
            }
            cc.radius = origRadius;
        }
    }

    /// <summary>
    /// Starts the teleports for the batch. It frees the beacons, waits for the full shrink, limbo
    /// and grow time, then clears all batch state so marking can resume.
    /// </summary>
    protected IEnumerator teleportAll () {
        isTeleporting = true;

        float teleportTimeStamp = Time.time;
        // Beacons are detached and lowered to y = 0.25 first, so they stay in place as the enemies
        // shrink.
        foreach (GameObject beaconObj in beaconList) {
            if (beaconObj != null) {
                beaconObj.transform.SetParent (null);
                beaconObj.transform.position = new Vector3 (beaconObj.transform.position.x, 0.25f, beaconObj.transform.position.z);
            }
        }
        foreach (KeyValuePair<GameObject, float> target in zombieTimePairs) {
            // Stored values are the mark time plus the duration, so the difference is usually zero
            // or negative. An enemy marked at 10 s with duration 2 stores 12; at teleport time 12
            // the difference is 0, which passes.
            if (teleportTimeStamp - target.Value <= calculatedTeleportDuration && !isTargetDead (target.Key)) {
                StartCoroutine (teleport (target.Key));
            }
        }
        // The beacons go back to the pool in the same frame they were detached.
        foreach (GameObject beaconObj in beaconList) {
            if (beaconObj != null) {
                BattleController.Instance.gameObjectPool.AddObjectToPool (beaconObj);
            }
        }
        // This wait matches each enemy's teleport, so the dictionary is cleared about when the
        // enemies finish.
        yield return new WaitForSeconds (shrinkTime + limboTime + growTime);
        currentTeleportCount = 0;
        beaconList.Clear ();
        zombieTimePairs.Clear ();
        isTeleporting = false;
    }

    //called when timer is stopped/happened to be destroyed
    public void restoreAllZombies () {
        // Undoes the mark effects on every still-tracked enemy: collider, color and slow. It does
        // not restore scale or position.
        foreach (KeyValuePair<GameObject, float> target in zombieTimePairs) {
            //data.Key -> zombie game object
            target.Key.GetComponent<Collider> ().enabled = true;
            ExecuteEvents.Execute<IChangeColorMod> (target.Key, null, (x, y) => x.RemoveColorChange (zombieColorModWhenTeleporting.name));
            if (Level >= 3) removeModifier (target.Key.GetComponent<ZombieLogic> ().ZombieInstance.GetAttribute ((int) attributeModifierData.attributeName));
        }
    }

    //handles the case for when a zombie dies before it is teleported
    public void OnDamagableDied (DamagableLogic sender) {
        // A removed enemy is skipped by teleportAll and no longer counts toward the damage formula
        // or the mark cap.
        zombieTimePairs.Remove (sender.gameObject);
    }

    /// <summary>
    /// Both helpers take Mod from attributeModifierData, which exists only after Level has been set
    /// to 3 or more.
    /// </summary>
    private void applyModifier (CustomAttribute cAttribute) {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.AddModifier (attributeModifier);
    }

    private void removeModifier (CustomAttribute cAttribute) {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.RemoveModifier (attributeModifier);
    }

    /// <summary>
    /// teleportToBall sends enemies to the ball's position when limbo ends.
    /// teleportToRandomLocation sends them to a spot chosen when the batch starts.
    /// </summary>
    public enum teleportMechanic {
        teleportToBall,
        teleportToRandomLocation
    }

}

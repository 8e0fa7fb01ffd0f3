/*
 * Runs a survival stage as a chain of numbered phases. EnterPhaseCoroutine sets the phase,
 * weather, difficulty, props and banner, then starts zombie spawning and a countdown. A phase ends
 * in one of two ways: the countdown expires and calls EnterNextPhase directly, or the last zombie
 * and wave are gone and FinishCurrentPhase runs. FinishCurrentPhase advances quests, shows the
 * finish UI and starts BeforeEnterNextPhaseCoroutine, which pays a bonus for unused time and may
 * divert into a specified chest, a weighted random chest or a special mode instead of the next
 * phase. Special modes report back through a static event, after which the next phase is entered.
 * Boss phases fall on multiples of period and mini-boss phases on multiples of miniPeriod.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Controller for survival mode stage
/// </summary>
public class SurvivalModeStageController : LevelLogic {
    [Header ("Survival Mode")]
    public int maxDifficulty = 1600;
    public int baseCountDownTime = 30;                      // anything that difficulty = 20
    /// <summary>
    /// Scales the square root of the difficulty ratio in CountDownTime; with ratio 1 and multiplier
    /// 2 the base time is doubled.
    /// </summary>
    public float phaseTimeToDifficultyMultiplier = 2;
    /// <summary>
    /// Cap for every non-boss countdown; boss phases return bossPhaseTime directly, uncapped.
    /// </summary>
    public float maxPhaseTime = 60;
    public float bossPhaseTime = 90;
    public int initLevelDifficulty = 20;                    // basis of difficulty
    /// <summary>
    /// Every positive multiple is a boss phase; it also sets LastPhase, the difficulty steps and
    /// when locked points open.
    /// </summary>
    public int period = 9;
    /// <summary>
    /// Positive multiples are mini-boss phases and the phases where a chest or special mode may be
    /// rolled; with the defaults 9 and 3 boss phases are multiples of it too.
    /// </summary>
    public int miniPeriod = 3;
    public List<SurvivalModeSpecialModeController> specialModeList;
    public SurvivalModeSpawnerAttribute spawnSpecialModeAttribute;
    public SurvivalModeSpawnerAttribute spawnChestAttribute;
    public GameObject speedChangeZoneGroup;
    /// <summary>
    /// Fraction of initLevelDifficulty added to the base difficulty per completed period.
    /// </summary>
    public float difficultyIncreasementAfterPeriod = 0.5f;
    /// <summary>
    /// Read at the phase's position within its period (1..period) and multiplied into the base
    /// difficulty.
    /// </summary>
    public AnimationCurve difficultyCurve;
    /// <summary>
    /// Recomputed at each phase entry; CountDownTime and the time bonus read it as a ratio to
    /// initLevelDifficulty.
    /// </summary>
    public int currentLevelDifficulty;
    protected float spawnSpecialModeWeight;                 // when spawn special mode, it would be high
    protected float spawnChestWeight;                       // in contrast to above
    /// <summary>
    /// Time.time at phase start; BeforeEnterNextPhaseCoroutine subtracts elapsed time from
    /// lastPhaseTime to find unused time.
    /// </summary>
    protected float lastPhaseStartTime;
    protected float lastPhaseTime;
    protected Coroutine phaseCountDownCoroutine;
    protected Coroutine enterPhaseCoroutine;
    protected SurvivalModeZombieSpawnerManager zombieSpawnerManager;
    protected SurvivalModePropSpawner propSpawner;
    protected SurvivalModeChestSpawner chestSpawner;
    /// <summary>
    /// Cursor into the shuffled specialModeList; SpawnSpecialMode advances it and reshuffles when
    /// it reaches the end.
    /// </summary>
    protected int lastSpawnSpecialModeID;
    /// <summary>
    /// Set when a special mode is started and cleared at the end of the next phase entry.
    /// </summary>
    protected bool spawnedBonusPhase = false;
    /// <summary>
    /// Keeps the per-phase quest from advancing more than once between two phase entries; reset in
    /// EnterPhaseCoroutine.
    /// </summary>
    private bool didAdvanceThisPhasesQuest;
    public List<SpecifiedRewardAtPhase> specifiedRewardAtPhaseList;     // this phase should have specified chest
    /// <summary>
    /// Only the first entry matching a phase is used, found by FindIndex; skipped while Halloween
    /// is active.
    /// </summary>
    public List<SpecifiedDaymomentAtPhase> specifiedDaymomentAtPhaseList;
    public SurvivalModeSpawnerAttribute rainyAttribute;
    /// <summary>
    /// Starts at 0 because Awake doesn't set it, so the first rain roll can't succeed; kept within
    /// rainyAttribute's min and max.
    /// </summary>
    private float rainyWeight;
    public int TierDifficulty { get { return GlobalGameController.Instance.currentSurvivalModeTier; } }

    public SurvivalModeChestSpawner ChestSpawner
    {
        get
        {
            return chestSpawner;
        }
    }

    public SurvivalModePropSpawner PropSpawner
    {
        get
        {
            return propSpawner;
        }
    }

    /// <summary>
    /// The setters clamp to the attribute's range so repeated success or failure changes can't push
    /// the odds past it; Awake writes the fields directly, unclamped.
    /// </summary>
    protected float SpawnSpecialModeWeight {
        get {
            return spawnSpecialModeWeight;
        }
        set {
            spawnSpecialModeWeight = Mathf.Clamp( value, spawnSpecialModeAttribute.minWeight, spawnSpecialModeAttribute.maxWeight );
        }
    }

    protected float SpawnChestWeight {
        get {
            return spawnChestWeight;
        }
        set {
            spawnChestWeight = Mathf.Clamp( value, spawnChestAttribute.minWeight, spawnChestAttribute.maxWeight );
        }
    }

    /// <summary>
    /// Raised from BeforeEnterNextPhaseCoroutine after the time bonus and before props are cleared.
    /// </summary>
    public static event Action<SurvivalModeStageController> OnPrepareEnterNextPhase;
    /// <summary>
    /// Raised whenever a specified chest, a random chest or a special mode takes the place of an
    /// ordinary next phase.
    /// </summary>
    public static event Action<SurvivalModeStageController> OnEnterBonusLevel;

    /// <summary>
    /// With period 9 and miniPeriod 3 this is also true on boss phases such as 9 and 18.
    /// </summary>
    public bool IsMiniBossPhase
    {
        get {
            return currentPhase > 0 && ( currentPhase % miniPeriod == 0 );
        }
    }

    public bool IsBossPhase {
        get {
            return currentPhase > 0 && ( currentPhase % period == 0 );
        }
    }

    /// <summary>
    /// True in the phase right after a boss phase, such as 10 or 19 with period 9.
    /// </summary>
    public bool IsLastBossPhase
    {
        get {
            int actualPhase = currentPhase - 1;
            return actualPhase > 0 && ( actualPhase % period == 0 );
        }
    }

    /// <summary>
    /// With period 9 and miniPeriod 3 this holds for phases 2, 4, 7, 13, 16, 22, 25: phases one
    /// past a miniPeriod multiple, except phase 1 and each phase right after a boss.
    /// </summary>
    public bool SpawnPropsInPhase( int phase )
    {
        return ( phase != 1 && (phase % miniPeriod == 1) && (phase % period != 1) ) || ( phase == 2 );
    }

    public SurvivalModeZombieSpawnerManager ZombieSpawnerManager {
        get {
            return zombieSpawnerManager;
        }
    }

    /// <summary>
    /// With defaults, difficulty 20 gives ratio 1, sqrt 1 times 2 is 2, times 30 is 60; phase 1
    /// scales that by 0.7 to 42, phase 2 by 0.8 to 48, phase 3 keeps 60. Difficulty 80 gives ratio
    /// 4, sqrt 2, times 2 is 4, times 30 is 120, capped to 60.
    /// </summary>
    public float CountDownTime
    {
        get
        {
            if ( IsBossPhase ) {
                return bossPhaseTime;
            }

            // Max(1, ...) keeps the time at least baseCountDownTime for low ratios.
            float returnVal = Mathf.Max( 1, Mathf.Sqrt( LevelDifficultyToBasicDifficulty ) * phaseTimeToDifficultyMultiplier) * baseCountDownTime;

            if ( !IsMiniBossPhase ) {
                if ( currentPhase % miniPeriod == 1 ) {
                    returnVal *= 0.7f;
                } else if ( currentPhase % miniPeriod == 2 ) {
                    returnVal *= 0.8f;
                }
            }

            return Mathf.Min( returnVal, maxPhaseTime );
        }
    }

    public int LevelDifficulty {
        get {
            return currentLevelDifficulty;
        }
    }

    /// <summary>
    /// Ratio of current to initial difficulty, 1 at difficulty 20 with default init.
    /// </summary>
    public float LevelDifficultyToBasicDifficulty {
        get {
            return (float)currentLevelDifficulty / initLevelDifficulty;
        }
    }

    public float SqrtLevelDifficultyToBasicDifficulty
    {
        get
        {
            return Mathf.Sqrt( LevelDifficultyToBasicDifficulty );
        }
    }

    public int LastPhase
    {
        get {
            // Tier 6 and below end after two full periods (18 phases with period 9), higher tiers
            // after three (27).
            return GlobalGameController.Instance.currentSurvivalModeTier <= 6 ? period * 2 : period * 3;
        }
    }

    /// <summary>
    /// The event is static, so the handler must be removed in OnDisable or a disabled or destroyed
    /// controller would still be called.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();
        SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeFinished += OnSurvivalModeSpecialModeFinished;
    }

    protected override void OnDisable() {
        base.OnDisable();
        SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeFinished -= OnSurvivalModeSpecialModeFinished;
    }

    protected override void Awake() {
        base.Awake();
        zombieSpawnerManager = GetComponentInChildren<SurvivalModeZombieSpawnerManager>();
        chestSpawner = GetComponentInChildren<SurvivalModeChestSpawner>();
        propSpawner = GetComponentInChildren<SurvivalModePropSpawner>();
        // Only disables this component; the rest of Awake still runs.
        if ( zombieSpawnerManager == null ) {
            Debug.LogError( "Failed to find survival mode zombie spawner manager. Disable survival mode stage controller" );
            enabled = false;
        }
        spawnSpecialModeWeight = spawnSpecialModeAttribute.initWeght;
        spawnChestWeight = spawnChestAttribute.initWeght;
        // Randomizes the order that SpawnSpecialMode walks through.
        CustomMethods.ShuffleList( specialModeList );
        // Points at z <= -20 start locked and are opened by EnterPhaseCoroutine when the phase
        // equals period.
        for ( int i = 0; i < stageArea.pointList.Count; ++i ) {
            StageCoordinatePoint point = stageArea.pointList[i];
            if ( point.position.z <= -20 ) {
                point.isUnlocked = false;
                point.unlockPhase = period;
            }
        }
    }

    public override void EnterPhase( int phase ) {
        // Ignores requests for the current or an earlier phase, and any request once CurrentPhase
        // reaches period * 3.
        if ( ( currentPhase >= phase ) || ( CurrentPhase == period * 3 ) ) {
            return;
        }
        StartCoroutine( EnterPhaseCoroutine( phase ) );
    }

    public override void RemoveZombieWave( ZombieWave wave ) {
        base.RemoveZombieWave( wave );
        // When the removed wave was the last and no zombie is alive, the phase is done.
        if ( alivedZombies.Count == 0 && zombieWaves.Count == 0 ) {
            FinishCurrentPhase();
        }
    }

    /// <summary>
    /// Base difficulty rises only once per whole period and never drops below initLevelDifficulty;
    /// the curve then shapes it by position within the period. The period parameter hides the
    /// field. With period 9 and increase 0.5, phase 28 gives progress 3, base 20 * 2.5 = 50, and
    /// the curve is read at 1.
    /// </summary>
    public int CalculateCurrentDifficulty( AnimationCurve curve, int phase, int period )
    {
        // phase % period gives 1..period-1, with 0 mapped to period below, so a boss phase reads
        // the curve at its end: phase 9 reads at 9, phase 10 at 1.
        int validPhase = phase % period;
        int returnVal = initLevelDifficulty;
        // (phase - 1) / period is already integer division; phase 9 gives 0 and phase 10 gives 1,
        // so the raise takes effect right after each boss phase.
        int phasePeriodProgress = Mathf.FloorToInt( ( phase - 1 ) / period );
        phasePeriodProgress = Mathf.Max( 0, phasePeriodProgress );
        if ( validPhase == 0 ) {
            validPhase = period;
        }
        returnVal = (int)( initLevelDifficulty * Mathf.Max( 1 , ( 1 + difficultyIncreasementAfterPeriod * phasePeriodProgress ) ) );
        float relativeWeight = curve.Evaluate( validPhase );
        int difficulty = Mathf.FloorToInt( relativeWeight * returnVal );
        // The curve can scale below the base; a curve value 0.5 on base 20 gives 10, which the
        // clamp lifts to 20.
        difficulty = Mathf.Clamp( difficulty, initLevelDifficulty, maxDifficulty );
        return difficulty;
    }

    /// <summary>
    /// Started from EnterPhaseCoroutine for every phase but the last. On timeout, remaining zombies
    /// are dropped from tracking and EnterNextPhase is called; this path runs neither
    /// FinishCurrentPhase nor BeforeEnterNextPhaseCoroutine.
    /// </summary>
    IEnumerator CountDownPhaseCoroutine( float time ) {
        SingleInstance<BattleUILogic>.Instance.timeCounter.SetTime( (int)time );
        yield return new WaitForSeconds( time );
        alivedZombies.Clear();
        SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
        EnterNextPhase();
    }

    /// <summary>
    /// Runs after FinishCurrentPhase. Zombies are paused and the timer frozen for one real-time
    /// second, unaffected by slow motion, before unused time is measured.
    /// </summary>
    IEnumerator BeforeEnterNextPhaseCoroutine() {
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
        SingleInstance<BattleUILogic>.Instance.timeCounter.Pause();
        yield return new WaitForSecondsRealtime( 1f );
        SingleInstance<BattleUILogic>.Instance.timeCounter.Play();
        // Time.time is scaled time. If the countdown was 42 and the phase was cleared after 30 s,
        // 12 s remain and are paid out as bonus.
        float usedPhaseTime = Time.time - lastPhaseStartTime;
        float leftPhaseTime = lastPhaseTime - usedPhaseTime;
        if ( leftPhaseTime > 0 ) {
            yield return StartCoroutine( GenerateBonusRewardAccordingToPhaseTime( leftPhaseTime, lastPhaseTime ) );
        } else {
            SingleInstance<BattleUILogic>.Instance.timeCounter.UpdateInstantly( 0 );
        }

        if (OnPrepareEnterNextPhase != null)
            OnPrepareEnterNextPhase( this );
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        yield return new WaitForSeconds( 1f );
        
        // Props are cleared one step ahead when the coming phase respawns them, with a second's
        // wait before the forced collection.
        if ( SpawnPropsInPhase( currentPhase + 1) ) {
            propSpawner.Clear();
            yield return new WaitForSeconds( 1f );
            System.GC.Collect();
        }

        // specific chest
        if (SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.useHeroMode == UseHeroMode.canUseUnlockedHeroGradually)
        {
            // Counts unlocked heroes not in the current sequence; when none remain the list is
            // emptied, so later phases skip specified rewards too.
            int numberOfUnlockedHeroNotUsedButCanUse = GlobalGameController.Instance.CurrentPlayer.heroInventory.Heros.Count - GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.Count;

            if (numberOfUnlockedHeroNotUsedButCanUse <= 0)
            {
                specifiedRewardAtPhaseList.Clear();
            }
            
            else
            {
                for (int i = 0; i < specifiedRewardAtPhaseList.Count; ++i)
                {
                    SpecifiedRewardAtPhase sp = specifiedRewardAtPhaseList[i];
                    // Entries due at or before the current phase are eligible, so an entry not yet
                    // paid out is offered again in a later phase.
                    if (sp.phase > currentPhase)
                    {
                        // skip
                    }
                    else
                    {
                        DropItemInfo dropItem = specifiedRewardAtPhaseList[i].dropItemInfoList.GetRandomItemFromList();
                        // On a failed spawn the loop moves to the next entry. On success the entry
                        // is removed and the coroutine ends without calling EnterNextPhase; the
                        // index shift from RemoveAt is harmless because the loop stops.
                        if (dropItem.prefab != null && chestSpawner.SpawnChestOfSpecifiedItem(dropItem))
                        {
                            if (OnEnterBonusLevel != null)
                                OnEnterBonusLevel(this);
                            SingleInstance<BattleController>.Instance.InBonusLevel = true;
                            specifiedRewardAtPhaseList.RemoveAt(i);
                            yield break;
                        }
                    }
                }


            }
        }

        // special mode
        if ( currentPhase % miniPeriod == 0 ) {
            // Weighted roll: chest weight 3 and special weight 7 give about a 30% chance to try a
            // chest first. If the chest roll misses or its spawn fails, a special mode is tried.
            float totalWeight = SpawnChestWeight + SpawnSpecialModeWeight;
            float randomNum = UnityEngine.Random.Range( 0f, totalWeight );
            if ( randomNum <= SpawnChestWeight && chestSpawner != null && chestSpawner.SpawnChestWithRandomDrop()) {
                if (OnEnterBonusLevel != null)
                    OnEnterBonusLevel(this);
                SingleInstance<BattleController>.Instance.InBonusLevel = true;
                // A win on one side moves both weights by their own success or failure change,
                // clamped by the property setters.
                SpawnChestWeight += this.spawnChestAttribute.weightChangeOnSuccess;
                SpawnSpecialModeWeight += this.spawnSpecialModeAttribute.weightChangeOnFailure;
                // The chest stage advances currentPhase here, and the coroutine then ends without
                // entering the next phase.
                currentPhase++;
                yield break;
            }
            if ( SpawnSpecialMode() ) {
                if (OnEnterBonusLevel != null)
                    OnEnterBonusLevel(this);

                // clear props since special mode contains static mode
                if ( currentPhase > period ) {
                    propSpawner.Clear();
                }
                if (speedChangeZoneGroup != null)
                    speedChangeZoneGroup.SetActive(false);
                spawnedBonusPhase = true;
                SpawnChestWeight += spawnChestAttribute.weightChangeOnFailure;
                SpawnSpecialModeWeight += spawnSpecialModeAttribute.weightChangeOnSuccess;
                yield break;
            }
        }

        yield return new WaitForSeconds( 1f );
        EnterNextPhase();
    }

    IEnumerator EnterPhaseCoroutine( int phase ) {
        if ( currentPhase > 1 ) {      // for the first time, is default state
            SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.clearStage;
        }
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
        SingleInstance<BattleController>.Instance.InBonusLevel = false;
        if ( stageArea != null ) {
            for ( int i = 0; i < stageArea.pointList.Count; ++i ) {
                StageCoordinatePoint point = stageArea.pointList[i];
                // Exact match: a point opens only when this phase is entered, not when it is
                // jumped over.
                if ( !point.isUnlocked && point.unlockPhase == phase ) {
                    point.isUnlocked = true;
                }
            }
        }
        // Set before the difficulty, weather and delegate so all of them use the new phase.
        currentPhase = phase;
        // Reset so the damage later reported to quests covers this phase only.
        SingleInstance<BattleController>.Instance.totalDamageCountReceived = 0;
        #region Specified day moment here
        if (!Halloween.IsActivated)
        {
            int momentIndex = specifiedDaymomentAtPhaseList.FindIndex(param => param.phase == currentPhase);
            if (momentIndex > -1)
            {
                DayMoment daymoment = specifiedDaymomentAtPhaseList[momentIndex].moment;
                Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(daymoment, false);
                Singleton<GlobalDayTimeController>.Instance.SetInitDayMoment(daymoment);
            }
        }
        #endregion

        #region Weather: Chance to be in rainy weather
        // A sunny phase shifts rainyWeight by weightChangeOnFailure, a rainy one by
        // weightChangeOnSuccess; boss phases and phases below minPhase are always sunny but still
        // shift the weight.
        float rainyRandom = UnityEngine.Random.Range( 0, rainyAttribute.maxWeight );
        if ( ( rainyRandom < rainyWeight ) && !IsBossPhase && ( currentPhase >= rainyAttribute.minPhase ) ) {
            CurrentWeather = Weather.rainy;
            rainyWeight += rainyAttribute.weightChangeOnSuccess;
        } else {
            CurrentWeather = Weather.sunny;
            rainyWeight += rainyAttribute.weightChangeOnFailure;
        }
        rainyWeight = Mathf.Clamp( rainyWeight, rainyAttribute.minWeight, rainyAttribute.maxWeight );
        #endregion

        // Computed before delegateOnEnterPhase so listeners see this phase's difficulty.
        currentLevelDifficulty = CalculateCurrentDifficulty( difficultyCurve, currentPhase, period );

        if ( delegateOnEnterPhase != null ) {
            delegateOnEnterPhase( this, phase );
        }

        // props
        if ( SpawnPropsInPhase( currentPhase )) {
            #region Edited -> Remove props when switching phase 
            propSpawner.Clear();
            yield return propSpawner.StartCoroutine( propSpawner.Spawn( SurvivalModePropSpawner.Mode.normal ) );
            #endregion
        } else if ( IsBossPhase) {
            #region Remove props when switching to boss mode
            propSpawner.Clear();
            yield return null;
            System.GC.Collect();
            yield return null;
            yield return propSpawner.StartCoroutine( propSpawner.Spawn( SurvivalModePropSpawner.Mode.boss ) );
            #endregion
        }

        SingleInstance<BattleController>.Instance.feverManager.RecoverFever();
        // Set again after the yields above, keeping zombies still through the two-second banner
        // wait.
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;

        #region Phase/Boss banner
        if ( IsBossPhase ) {
            SingleInstance<BattleUILogic>.Instance.banner.RunEnterBossBanner();
        }
        else if (currentPhase > 1)
        {
            SingleInstance<BattleUILogic>.Instance.banner.RunEnterPhaseBanner( currentPhase );

        }
        #endregion
        // FinishCurrentPhase acts only once the state is inStage, so it does nothing until this
        // wait ends.
        yield return new WaitForSeconds(2f);
        SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.inStage;
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = false;

        // Reset here so FinishCurrentPhase can advance the phase quest once in this phase.
        didAdvanceThisPhasesQuest = false;
        // Zombies and zombie props already placed under this stage object are handed to AddZombie
        // before spawning starts.
        ZombieLogic[] initZombies = GetComponentsInChildren<ZombieLogic>();
        for ( int j = 0; j < initZombies.Length; ++j ) {
            AddZombie( initZombies[j].gameObject );
        }

        ZombiePropLogic[] initZombiesProp = GetComponentsInChildren<ZombiePropLogic>();
        for ( int j = 0; j < initZombiesProp.Length; ++j ) {
            AddZombie( initZombiesProp[j].gameObject );
        }

        zombieSpawnerManager.StartNewPhase( phase );
        // A countdown left from the previous phase would otherwise fire EnterNextPhase during this
        // one.
        if ( phaseCountDownCoroutine != null ) {
            StopCoroutine( phaseCountDownCoroutine );
        }
        lastPhaseStartTime = Time.time;
        // The last phase has no countdown and lastPhaseTime 0; it ends only through
        // FinishCurrentPhase.
        lastPhaseTime = ( currentPhase !=  LastPhase) ? CountDownTime : 0;
        if ( currentPhase != LastPhase ) { // last phase doesn't need to countdown
            phaseCountDownCoroutine = StartCoroutine( CountDownPhaseCoroutine( lastPhaseTime ) );
        }
        spawnedBonusPhase = false;
    }

    /// <summary>
    /// Walks the shuffled list from the cursor and starts the first entry whose minPhase has been
    /// reached; skipped entries still advance the cursor. The list is reshuffled and the cursor
    /// reset once it reaches Count - 1. Returns false on an empty list or when no remaining entry
    /// qualifies.
    /// </summary>
    bool SpawnSpecialMode() {
        if ( specialModeList.Count <= 0 ) {
            return false;
        }

        if ( lastSpawnSpecialModeID >= specialModeList.Count - 1 ) {
            lastSpawnSpecialModeID = 0;
            CustomMethods.ShuffleList( specialModeList );
        }

        while ( lastSpawnSpecialModeID < specialModeList.Count ) {
            SurvivalModeSpecialModeController controller = specialModeList[lastSpawnSpecialModeID];
            ++lastSpawnSpecialModeID;
            if ( controller != null && controller.minPhase <= currentPhase ) {
                // Boards are small before the first boss phase and large from it on.
                if ( currentPhase < period ) {
                    controller.gameBoardSize = GameBoardSize.Small;
                } else {
                    controller.gameBoardSize = GameBoardSize.Large;
                }
                SingleInstance<BattleController>.Instance.feverManager.PauseFever();
                controller.StartGenerateStage();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reached from RemoveZombieWave and HandleOnDamagableObjectDisappear. The inStage check drops
    /// calls made while another state is set, such as during the banner wait.
    /// </summary>
    public void FinishCurrentPhase() {
        if ( SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage ) {
            alivedZombies.Clear();
            zombieWaves.Clear();
            BroadcastOnObjectiveAchievedEvent();

            // Clearing the last phase advances the tier quest with TierDifficulty and returns
            // before the finish UI and the next-phase coroutine run.
            if ( currentPhase == LastPhase) {
                Singleton<QuestPool> 
                    .Instance.advanceLevelCompleteQuests( 1, 
                      GlobalGameController.Instance.CurrentPlayer.heroSequence,
                levelCompleteQuest.completeType.tier,
                SingleInstance<BattleController>.Instance.CurrentDifficulty,
                SingleInstance<BattleController>.Instance.CurrentLevelMode,
                BattleController.Result.win,
                SingleInstance<BattleController>.Instance.currentHeroDeaths,
                SingleInstance<BattleController>.Instance.skillUsesTotal,
                SingleInstance<BattleController>.Instance.totalDamageCountReceived,
                SingleInstance<BattleController>.Instance.propsDestroyed,
                SingleInstance<BattleController>.Instance.ballLossRetrieve,
                9999,
                TierDifficulty);
                return;
            } else {
                // ^^ This function is called multiple times
                if (! didAdvanceThisPhasesQuest)
                {
                    didAdvanceThisPhasesQuest = true;

                    Singleton<QuestPool>
                        .Instance.advanceLevelCompleteQuests(1,
                          GlobalGameController.Instance.CurrentPlayer.heroSequence,
                    levelCompleteQuest.completeType.phase,
                    SingleInstance<BattleController>.Instance.CurrentDifficulty,
                    SingleInstance<BattleController>.Instance.CurrentLevelMode,
                    BattleController.Result.win,
                    SingleInstance<BattleController>.Instance.currentHeroDeaths,
                    SingleInstance<BattleController>.Instance.skillUsesTotal,
                    SingleInstance<BattleController>.Instance.totalDamageCountReceived,
                    SingleInstance<BattleController>.Instance.propsDestroyed,
                    SingleInstance<BattleController>.Instance.ballLossRetrieve,
                    9999,
                    9999);
                }
            }
            
            {
                BattleUILogic battleUILogic = SingleInstance<BattleUILogic>.Instance;
                battleUILogic.StartCoroutine( 
                                             battleUILogic.ShowFinishStageUI(false, BattleController.Result.win, null));
            }
            if (IsBossPhase) {
                GlobalGameController.Instance.CurrentPlayer.ReviveAll( 0.1f );
            }

            // Stopped so the countdown can't start a second transition while
            // BeforeEnterNextPhaseCoroutine runs.
            if ( phaseCountDownCoroutine != null ) {
                StopCoroutine( phaseCountDownCoroutine );
            }
            StartCoroutine( BeforeEnterNextPhaseCoroutine() );
        }
    }

    /// <summary>
    /// Each 5 seconds of unused time, rounded up, pays one reward: 12 s left gives three payouts
    /// (12, 7, 2). Gems are possible only when at least 15% of the phase time is left. In that case
    /// each payout is a gem at survivalModePhaseTimeBonusGemRate odds, otherwise gold scaled by the
    /// square root of the difficulty ratio, at least 1.
    /// </summary>
    IEnumerator GenerateBonusRewardAccordingToPhaseTime( float leftPhaseTime, float totalPhaseTime) {
        GlobalSettings globalSetting = GlobalGameController.Instance.CurrentGlobalSetting;
        float sqrtDifficulty = Mathf.Max( 1, Mathf.Sqrt( LevelDifficultyToBasicDifficulty ) );
        float leftTimeRatio = leftPhaseTime / totalPhaseTime;
        float randomNum = 0;
        float diamondThreshold = 0.15f;
        bool canSpawnDiamond = leftTimeRatio >= diamondThreshold;
        float diamondRate = canSpawnDiamond ? globalSetting.survivalModePhaseTimeBonusGemRate : 0f;
        Reward reward_gold = new Reward();
        reward_gold.myRewardType = ItemType.gold;
        reward_gold.amount = Mathf.CeilToInt( globalSetting.survivalModePhaseTimeBonusCoin * ( sqrtDifficulty ) * globalSetting.survivalModePhaseTimeBonusToDifficultyMultiplier );
        Reward reward_gem = new Reward();
        reward_gem.myRewardType = ItemType.gems;
        reward_gem.amount = globalSetting.surviavlModePhaseTimeBonusGem;
        // The timer display jumps to zero as payouts begin.
        SingleInstance<BattleUILogic>.Instance.timeCounter.time = 0;
        while ( leftPhaseTime > 0 ) {
            leftPhaseTime -= 5;
            randomNum = UnityEngine.Random.Range( 0f, 1f );
            if ( randomNum < diamondRate ) {
                GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle( reward_gem );
            } else {
                GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle( reward_gold );
            }
            // Real-time waits keep the payout pace independent of time scale.
            yield return new WaitForSecondsRealtime( 0.02f );
        }
    }

    /// <summary>
    /// Only reacts for the active stage and for objects on the enemy or character layer.
    /// </summary>
    protected override void HandleOnDamagableObjectDisappear( DamagableLogic sender ) {
        if ( SingleInstance<BattleController>.Instance.CurrentStageId == this.index && (CustomMethods.HasLayer( 1 << sender.gameObject.layer, GlobalSettings.enemyLayer | GlobalSettings.characterLayer ))) {
            int index = alivedZombies.FindIndex( z => ( z.gameObject == sender.gameObject ) );
            if ( index > -1 ) {
                alivedZombies.RemoveAt( index );
                if ( alivedZombies.Count == 0 && zombieWaves.Count == 0 ) {
                    FinishCurrentPhase();
                }
            }
            int threshold = 0;
            // Thresholds are indexed by phase - 1 and read only when the array covers this phase.
            if ( currentData.finalRushEnemyAmountThreshold != null && this.currentPhase > 0 && currentData.finalRushEnemyAmountThreshold.Length >= this.currentPhase && currentData.finalRushEnemyAmountThreshold.Length > 0) {
                threshold = currentData.finalRushEnemyAmountThreshold[currentPhase - 1];
            }
            // Fury starts once spawning is done and between 1 and threshold zombies remain; with
            // threshold 3, the kill that leaves 3 alive triggers it.
            if ( threshold > 0 && zombieSpawnerManager.allSpawningCompleted && alivedZombies.Count <= threshold && alivedZombies.Count > 0 ) {
                // Zeroed in the data itself so this phase's entry starts fury at most once.
                currentData.finalRushEnemyAmountThreshold[currentPhase - 1] = 0;
                StartCoroutine( EnterFuryCoroutine() );
            }
        }
    }

    /// <summary>
    /// Runs for every finished special mode. Unless the following phase is a boss or mini-boss
    /// multiple, the special mode counts as a cleared phase: the phase quest advances and
    /// currentPhase is stepped past it. With the defaults, finishing at phase 3 moves to 4 before
    /// EnterNextPhase.
    /// </summary>
    private void OnSurvivalModeSpecialModeFinished( SurvivalModeSpecialModeController obj ) {
        // if special mode phase, then +1 phase
        // check phase quest here
        if ( ( currentPhase + 1 ) % period != 0 && ( currentPhase + 1 ) % miniPeriod != 0 ) {
            Singleton<QuestPool> 
                .Instance.advanceLevelCompleteQuests( 1, 
                        GlobalGameController.Instance.CurrentPlayer.heroSequence,
                        levelCompleteQuest.completeType.phase,
                        SingleInstance<BattleController>.Instance.CurrentDifficulty,
                        SingleInstance<BattleController>.Instance.CurrentLevelMode,
                        BattleController.Result.win,
                        SingleInstance<BattleController>.Instance.currentHeroDeaths,
                        SingleInstance<BattleController>.Instance.skillUsesTotal,
                        SingleInstance<BattleController>.Instance.totalDamageCountReceived,
                        SingleInstance<BattleController>.Instance.propsDestroyed,
                        SingleInstance<BattleController>.Instance.ballLossRetrieve,
                        9999,
                        9999);
            ++currentPhase;
        }
        // The ball is retrieved and the speed-change zones switched back on, undoing what
        // BeforeEnterNextPhaseCoroutine disabled for the special mode.
        SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.betweenStage;
        SingleInstance<BattleController>.Instance.RetrieveBall( SingleInstance<BattleController>.Instance.MainBall, true, false );
        if ( speedChangeZoneGroup != null )
            speedChangeZoneGroup.SetActive(true);
        EnterNextPhase();
    }
}

/*
 * Runs one stage of a wave-based battle. It tracks the living enemies and the pending zombie
 * waves, moves through numbered phases by countdown or by low enemy count, and announces when the
 * stage objective is met. Awake caches the child groups. Initialize, which runs only once, picks
 * the normal or elite data, sets the weather, finds a boss and builds the zones. StartStage counts
 * the phases and enters phase 1, after which Update and the enemy-removal handlers call
 * EnterPhase. Handlers for the static battle and wave events compare stage ids with index, so each
 * stage instance reacts only to its own level. The handlers also show or hide objects between
 * neighbouring stages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;

public class LevelLogic : MonoBehaviour
{
    public static int editor_stagePhase;
    public static LevelDifficulty editor_levelDifficulty;

	[Tooltip("The phase index which contains a boss. If it's -1, it is ignored.")]
	public int bossPhase = -1;
	/// <summary>
	/// Next phase to enter. It starts at 1, and each EnterPhase that loads phase data raises it by
	/// one, so after StartStage it is 2.
	/// </summary>
	protected int targetPhase = 1;
    [HideInInspector]
    public string stageId;
    public string stageName;
    public LevelLogicData data;
	public LevelLogicData elite_data;
    protected LevelLogicData currentData;
	[Tooltip("If the level is automatically finished when all enemies are cleared. It's used for speicfic levels like when a hero is rescued, we need the hero cinematic to be finished.")]
	public bool autoFinishStage = true;
	[Tooltip("If checked, won't win battle when all zombies are killed. Then manual winbattle()")]
	public bool autoWinBattle = true;
	public float energyDropRateMultiplier = 1f;
	public List<ZombieWave> zombieWaves = new List<ZombieWave>();
	public bool drawGizmos;
    protected bool initialized;
    protected bool stageStarted;
    /// <summary>
    /// Stage id behind LevelID. It is compared with BattleController's current, first and final
    /// stage ids and with the LevelID of each wave.
    /// </summary>
    protected int index;
    public static event Action<LevelLogic> OnNextLevelHiddenObjectsShown;
    public static event Action<LevelLogic, int> OnEnterPhase;
    public static event Action<LevelLogic, int> OnAllZombieWavesSpawned;
	public static event Action<LevelLogic> OnStageObjectiveAchieved;
    protected bool hasBoss;
    protected GameObject boss;
    public int LevelID
    {
        get { return index; }
        set { index = value; }
    }

    public float StageBeginTime
    {
        get;
        set;
    }

    public bool HasBoss
    {
        get { return hasBoss; }
    }

	public bool HasMiniBoss
	{
		get { return bossPhase >= 0; }
	}

    public GameObject Boss
    {
        get { return boss; }
        set { boss = value; }
    }

    public int ZombieCount
    {
        get { return alivedZombies.Count; }
    }

    /// <summary>
    /// Seconds left in the current phase. It starts large, so nothing fires until EnterPhase loads
    /// a real duration. At or below -1, Update ignores it.
    /// </summary>
    protected float phaseTimer = 9999f;
    protected int currentPhase;
    /// <summary>
    /// Enemy count at or below which the stage may leave the current phase early. It keeps its last
    /// value when a phase has no entry of its own.
    /// </summary>
    protected int targetLowEnemyThreshold;
    protected float targetPhaseTime;
    protected int totalPhase;

    /// <summary>
    /// Enemies counted toward the objective. Entries leave through RemoveZombie or
    /// HandleOnDamagableObjectDisappear, and the objective fires when the list empties.
    /// </summary>
    public List<GameObject> alivedZombies;
    protected LevelDifficulty difficultyMode;
    /// <summary>
    /// Objects hidden or shown together by ToggleNextLevelHiddenObjects. It starts as every such
    /// child found in Awake, and the rain instance is added when it is created.
    /// </summary>
    protected List<HiddenObjectInNextLevel> hiddenObjectsInNextLevelList;

	public GameObject rainPrefab;

    protected Rect2D ballZone;
    protected Rect2D mainZone;

    public Rect2D overrideMainZone = new Rect2D(6,-4,12,33);
    public Rect2D overrideBallZone = new Rect2D(11.0f,1,22,37);
    public Rect2D zombieAttackZone = new Rect2D(11.0f, -1, 22f, 37f);

    public bool useOverrideMainZone;
    public bool useOverrideBallZone;
    public bool enableZombieAttackZone;
    protected Transform actors;
    protected Transform props;
    protected StageArea stageArea;
    protected GameObject enemyGroup;
    public System.Action<LevelLogic, bool> delegateOnToggleNextlevelHiddenObjects;

    protected Weather weather;
    public Weather CurrentWeather
    {
        get
        {
            return weather;
        }
        // Any weather other than sunny counts as rain here. The rain object is created only once,
        // falling back to a Resources prefab if none is assigned, and is parented under actors.
        // Actors must already be cached by Awake.
        set
        {
            weather = value;
            if (weather == Weather.sunny)
            {
                if (rainInstance != null)
                    rainInstance.SetActive(false);
            }
            else
            {
                //Rain
                if (rainPrefab == null)
                    rainPrefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Rain_04");
                if (rainInstance == null && rainPrefab != null)
                {
                    rainInstance = GameObject.Instantiate(rainPrefab);
                    rainInstance.transform.SetParent(actors);
                    // Registering the rain lets ToggleNextLevelHiddenObjects hide it together with
                    // the other next-level objects.
                    var hiddenObj = rainInstance.GetComponent<HiddenObjectInNextLevel>();
                    if (hiddenObj != null && !hiddenObjectsInNextLevelList.Contains(hiddenObj))
                        hiddenObjectsInNextLevelList.Add(hiddenObj);
                }
                if (rainInstance != null)
                    rainInstance.SetActive(true);
            }
        }
    }


    protected GameObject rainInstance;

    public Transform ShipArrivalPoint
    {
        get
        {
            return this.transform;
        }
    }

    public LevelDifficulty DifficultyMode
    {
        get
        {
            return difficultyMode;
        }

        set
        {
            difficultyMode = value;
        }
    }

    public int CurrentPhase
    {
        get
        {
            return currentPhase;
        }
        set
        {
            currentPhase = value;
        }
    }

    public LevelLogicData Data
    {
        get
        {
            return currentData;
        }
    }

    /// <summary>
    /// Exposes the static OnEnterPhase event so that EnterPhase can null-check it and invoke it.
    /// </summary>
    protected Action<LevelLogic, int> delegateOnEnterPhase
    {
        get
        {
            return OnEnterPhase;
        }
    }

    public Transform Actors
    {
        get
        {
            if (actors == null)
                actors = this.transform.Find("Actor Group");
            return actors;
        }
    }

    public Transform Props
    {
        get
        {
            if (props == null)
                props = this.transform.Find("Props Group");
            return props;
        }
    }

    /// <summary>
    /// Expects an "Enemy Group" child under the Actors transform.
    /// </summary>
    public GameObject EnemyGroup
    {
        get
        {
            if (enemyGroup == null)
                enemyGroup = Actors.Find("Enemy Group").gameObject;
            return enemyGroup;
        }
    }

    public Rect2D BallZone
    {
        get
        {
            return ballZone;
        }
    }

    public Rect2D MainZone
    {
        get
        {
            return mainZone;
        }
    }

    private Vector3 stageCenter = new Vector3(0,0,0);

    public Vector3 StageCenter
    {
        // Only this getter ever writes stageCenter, so x and y stay at zero. For example, z = 100
        // and a mainZone height of 30 give (0, 0, 85).
        get
        {
            stageCenter.Set(stageCenter.x, stageCenter.y, transform.position.z - mainZone.height * 0.5f);
            return stageCenter;
        }
    }

    public bool AllZombieWavesAppeared
    {
        // Completed waves are removed from zombieWaves, so an empty or null list means no waves
        // are pending.
        get
        {
            return zombieWaves == null || zombieWaves.Count == 0;
        }
    }

	public StageArea MyStageArea
	{
		get
		{
			return stageArea;
		}
	}

    public void SetOverrideCamera(bool enable)
    {
        data.overrideCameraTransform = enable;
    }

    protected LevelMode CurrentLevelMode
    {
        get
        {
            return SingleInstance<BattleController>.Instance.CurrentLevelMode;
        }
    }

    /// <summary>
    /// Caches the child groups and the hidden objects, and starts from the normal data. Initialize
    /// may later swap currentData to elite_data.
    /// </summary>
    protected virtual void Awake()
    {
        actors = this.transform.Find("Actor Group");
        props = this.transform.Find("Props Group");
        stageArea = this.GetComponentInChildren<StageArea>();
        hiddenObjectsInNextLevelList = this.GetComponentsInChildren<HiddenObjectInNextLevel>().ToList();
        alivedZombies = new List<GameObject>();
        currentData = data;
    }

    protected virtual void OnEnable()
    {
        // Every subscription here has a matching removal in OnDisable, so a disabled stage
        // receives no battle events.
        DamagableLogic.OnDamagableObjectDisappear += HandleOnDamagableObjectDisappear;
        BattleController.OnBattleBegan += HandleOnBattleBegan;
        BattleUILogic.OnBattleResultPageShown += HandleOnBattleResultPageShown;
        BattleController.OnGoToNextStage += HandleOnGoToNextStage;
        BattleController.OnStageFinished += HandleOnLevelFinished;
        ZombieWave.OnZombieWaveAdded += ZombieWave_OnZombieWaveAdded;
        ZombieWave.OnZombieWaveCompleted += ZombieWave_OnZombieWaveCompleted;
    }

    protected virtual void OnDisable()
    {
        DamagableLogic.OnDamagableObjectDisappear -= HandleOnDamagableObjectDisappear;
        BattleController.OnBattleBegan -= HandleOnBattleBegan;
        BattleUILogic.OnBattleResultPageShown -= HandleOnBattleResultPageShown;
        BattleController.OnGoToNextStage -= HandleOnGoToNextStage;
        BattleController.OnStageFinished -= HandleOnLevelFinished;
        ZombieWave.OnZombieWaveAdded -= ZombieWave_OnZombieWaveAdded;
        ZombieWave.OnZombieWaveCompleted -= ZombieWave_OnZombieWaveCompleted;
    }

    /// <summary>
    /// Passing includeInactive as true finds adapters and phase groups that start inactive and
    /// switches them on.
    /// </summary>
    private void Start()
    {
        var adaptors = GetComponentsInChildren<DifficultyAdapter>(true);

        foreach (var a in adaptors)
        {
            a.gameObject.SetActive(true);
        }

        var groups = GetComponentsInChildren<ZombiePhaseGroup>(true);

        foreach (var a in groups)
        {
            a.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The countdown runs only between StartStage and HandleOnLevelFinished. Once the timer falls
    /// below zero, it is pinned at 0 and the target phase is entered. A timer sitting at exactly 0
    /// neither counts down nor fires again until EnterPhase loads a new duration.
    /// </summary>
    private void Update()
    {
        if (stageStarted)
        {
            if (phaseTimer <= -1f)
            {
                return;
            }

            if (phaseTimer < 0)
            {
                phaseTimer = 0;
                EnterPhase(targetPhase);
            }
            else if (phaseTimer > 0)
            {
                phaseTimer -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// The guard makes repeat calls do nothing. This matters for InitZone, because zombieAttackZone
    /// is overwritten with its own transformed value.
    /// </summary>
    public virtual void Initialize()
    {
        if(!initialized)
        {
            initialized = true;
            var logics = this.transform.GetComponentsInChildren<ILevelID>();
            foreach (var l in logics)
            {
                l.LevelID = index;
            }

            // Elite data applies only in normal and weekly modes. In any other mode the phase
            // arrays of data are emptied, so StartStage never counts phases and no phase timer is
            // loaded.
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.normal || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {

				if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
                {
                    currentData = elite_data;
                }
            }
            else
            {
                data.phaseDuration = new int[0];
                data.phaseLowEnemyThreshold = new int[0];
            }

            // Goes through the CurrentWeather setter, so rain is created here if needed.
            CurrentWeather = currentData.weather;

            // If several zombies are marked as boss, the last one found is kept.
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.normal || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
            {
                var monsters = transform.GetComponentsInChildren<ZombieLogic>();
                foreach (var m in monsters)
                {
                    if (m.isBoss)
                    {
                        hasBoss = true;
                        boss = m.gameObject;
                    }
                }
            }
            StartCoroutine(CheckWall());
            var batches = GetComponentsInChildren<BatchInRuntime>();
            foreach(var b in batches)
            {
                b.Batch();
            }
            
            InitZone();
        }

    }

    /// <summary>
    /// Adds an empty wall under the first child when the stage has no WallLogic. The load is
    /// asynchronous, so the wall appears a frame or more after Initialize.
    /// </summary>
    private IEnumerator CheckWall()
    {
        var wall = GetComponentInChildren<WallLogic>();
        if (wall == null)
        {
            var request = Resources.LoadAsync<GameObject>("Prefabs/Utility/EmptyWall");
            yield return request;
            if (request.isDone && request.asset != null)
            {
                var go = request.asset as GameObject;
                GameObject.Instantiate(go, transform.GetChild(0));
            }
        }
    }

    /// <summary>
    /// Keeps the rain's world y as its local y and zeroes its local x and z. The stage's position
    /// compared with the first stage then decides what is shown. The first stage is left as is. The
    /// next stage hides its next-level objects. Stages after that deactivate their first two
    /// children until DelayEnableNextLevelCoroutine turns them back on.
    /// </summary>
    protected virtual void BeginBattle()
    {
        if (rainInstance != null)
        {
            Vector3 pos = Vector3.zero;
            pos.y = rainInstance.transform.position.y;
            rainInstance.transform.localPosition = pos;
        }

        if (index == SingleInstance<BattleController>.Instance.FirstStageId)
        {

        }
        else if (index > SingleInstance<BattleController>.Instance.FirstStageId + 1)
        {
            for (int i = 0; i < 2; i++)
            {
                this.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else if (index == SingleInstance<BattleController>.Instance.FirstStageId + 1)
        {
            ToggleNextLevelHiddenObjects(false);
        }
    }

	/// <summary>
	/// Only Weather.rainy switches the day moment. At night or dusk the current lighting is kept.
	/// </summary>
	public void EnterStage()
	{
		if (CurrentWeather == Weather.rainy)
		{
			if(rainInstance!=null)
				rainInstance.SetActive(true);

			if (Singleton<GlobalDayTimeController>.Instance.currentDayMoment != DayMoment.night && Singleton<GlobalDayTimeController>.Instance.currentDayMoment != DayMoment.dusk)
			{
				Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.rainy, false);
				Singleton<GlobalDayTimeController>.Instance.SetInitDayMoment(DayMoment.rainy);
			}
		}
	}

    public virtual void StartStage()
    {
        stageStarted = true;

        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.normal || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
        {
            // The phase count is the longer of the two arrays. For example, durations {30, 45, 60}
            // and thresholds {5, 3} give 3 phases.
            totalPhase = Mathf.Max(currentData.phaseDuration.Length, currentData.phaseLowEnemyThreshold.Length);
        }

		AnalyticsManager.stageStartEvent(SingleInstance<BattleController>.Instance);
        StageBeginTime = Time.time;
        EnterPhase(1);
    }

    /// <summary>
    /// Looks only at the first root object of the scene. It returns null and logs an error if that
    /// object has no LevelLogic or if the scene is empty.
    /// </summary>
    public static LevelLogic FindLevelLogicFromScene(Scene scene)
    {
        var roots = scene.GetRootGameObjects();
        if (roots.Length > 0)
        {
            var go = roots[0];
            var logic = go.GetComponent<LevelLogic>();
            if (logic == null)
                Debug.LogError("Failed to find levellogic in the root gameObject");
            return logic;
        }
        else
        {
            Debug.LogError("Failed to find level logic. The scene is empty.");
            return null;
        }
    }

    /// <summary>
    /// Each damagable zombie child gets OnDeath(0, true) and then OnDisappear through the IDeath
    /// handler, and every spawner is switched off.
    /// </summary>
    public virtual void ClearStage()
    {
        var zombies = transform.GetComponentsInChildren<DamagableZombieLogic>();
        for (int i = 0; i < zombies.Length; ++i)
        {
            ExecuteEvents.Execute<IDeath>(zombies[i].gameObject, null, (x, y) => { x.OnDeath(0, true); });
            ExecuteEvents.Execute<IDeath>(zombies[i].gameObject, null, (x, y) => { x.OnDisappear(); });
        }

        var spawners = transform.GetComponentsInChildren<IZombieSpawner>();
        foreach (var s in spawners)
        {
            s.SetActive(false);
        }
    }

    /// <summary>
    /// Phases only move forward: a call for the current phase or an earlier one does nothing. Stage
    /// points are unlocked before listeners are told. For example, with durations {30, 45} and
    /// thresholds {5}, phase 1 loads 30 s and threshold 5, and phase 2 loads 45 s and keeps
    /// threshold 5. Phase 3 is past totalPhase, so it loads nothing and the timer stays stopped at
    /// 0.
    /// </summary>
    public virtual void EnterPhase(int phase)
    {
        if (currentPhase >= phase)
        {
            return;
        }

        if (stageArea != null)
        {
            for (int i = 0; i < stageArea.pointList.Count; ++i)
            {
                var p = stageArea.pointList[i];
                if (!p.isUnlocked && p.unlockPhase == phase)
                {
                    p.isUnlocked = true;
                }
            }
        }

        currentPhase = phase;

        if (delegateOnEnterPhase != null)
        {
            delegateOnEnterPhase(this, phase);
        }

        if (currentPhase <= totalPhase)
        {
            if (currentPhase <= currentData.phaseDuration.Length)
            {
                // Arrays are 1-based by phase, so phase n reads entry n - 1.
                targetPhaseTime = currentData.phaseDuration[currentPhase - 1];
                phaseTimer = targetPhaseTime;
            }

            if (currentPhase <= currentData.phaseLowEnemyThreshold.Length)
            {
                targetLowEnemyThreshold = currentData.phaseLowEnemyThreshold[currentPhase - 1];
            }
            targetPhase++;
        }
    }

    public virtual void EnterNextPhase()
    {
        EnterPhase(currentPhase + 1);
    }

    /// <summary>
    /// Null entries, such as destroyed objects, are skipped. The delegate is still invoked after
    /// the loop.
    /// </summary>
    public virtual void ToggleNextLevelHiddenObjects(bool active)
    {
        for (int i = 0; i < hiddenObjectsInNextLevelList.Count; ++i)
        {
            var hiddenObjInNextLevel = hiddenObjectsInNextLevelList[i];
            if (hiddenObjInNextLevel != null)
            {
                hiddenObjectsInNextLevelList[i].gameObject.SetActive(active);
            }
        }

        if (delegateOnToggleNextlevelHiddenObjects != null)
        {
            delegateOnToggleNextlevelHiddenObjects(this, active);
        }
    }

    /// <summary>
    /// Only objects on the enemy layer are counted, and each is counted once.
    /// </summary>
    public virtual void AddZombie(GameObject zombie)
    {
        if (zombie.HasLayer(GlobalSettings.enemyLayer))
            if (!alivedZombies.Contains(zombie))
            {
                alivedZombies.Add(zombie);
            }
    }

    /// <summary>
    /// Emptying the list fires the objective broadcast without checking whether any waves are still
    /// pending.
    /// </summary>
    public virtual void RemoveZombie(GameObject zombie)
    {
        if (alivedZombies.Contains(zombie))
        {
            alivedZombies.Remove(zombie);

            if (alivedZombies.Count == 0)
            {
                BroadcastOnObjectiveAchievedEvent();
            }
        }
    }

    public virtual void AddZombieWave(ZombieWave wave)
    {
        if (zombieWaves != null)
            if (!zombieWaves.Contains(wave))
            {
                zombieWaves.Add(wave);
            }
    }

    /// <summary>
    /// Runs the phase and objective checks only when this is the current stage and a phase has
    /// begun. The early phase change also needs every wave of the current or an earlier phase to be
    /// finished. OnAllZombieWavesSpawned is raised after every wave removed here, whether or not
    /// other waves remain.
    /// </summary>
    public virtual void RemoveZombieWave(ZombieWave wave)
    {
        if (zombieWaves != null && zombieWaves.Contains(wave))
        {
            zombieWaves.Remove(wave);
        }

        if (SingleInstance<BattleController>.Instance.CurrentStageId == index)
        {
            if (currentPhase > 0)
            {
                if (alivedZombies.Count <= targetLowEnemyThreshold && currentPhase < targetPhase)
                {
                    if (AllZombieWavesOfCurrentPhaseCleared)
                    {
                        EnterPhase(targetPhase);
                    }
                }

                if (alivedZombies.Count == 0 && zombieWaves.Count == 0)
                {
                    BroadcastOnObjectiveAchievedEvent();
                }

                if (OnAllZombieWavesSpawned != null)
                {
                    OnAllZombieWavesSpawned(this, currentPhase);
                }
            }
        }
    }

	public void BroadcastOnObjectiveAchievedEvent()
	{
		StartCoroutine(BroadcastCoroutine());
	}

	/// <summary>
	/// On the final stage the event is held back. A guest waits until the game goes offline or the
	/// player logs in. Other players who are past the first level point get a retry window while
	/// the pre-requests have not all succeeded and no log is showing, and they wait for those
	/// requests. Every other stage raises the event at once.
	/// </summary>
	IEnumerator BroadcastCoroutine()
	{
		if (this.LevelID == SingleInstance<BattleController>.Instance.FinalStageId)
		{
			if (Singleton<PlayFabManager>.Instance.isGuestMode)
			{
				Singleton<PlayFabManager>.Instance.isGuestModeWaitForClose = true;
				yield return new WaitUntil(()=> { return Singleton<GlobalGameController>.Instance.offlineMode || Singleton<PlayFabManager>.Instance.isLoggedIn;});
			}
			else
			{
				if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 1)
				{
					if (!Singleton<CommunicationController>.Instance.preRequestsAllSuccess && !Singleton<UIGlobalCanvas>.Instance.uiLog.isShowing)
					{
						Singleton<CommunicationController>.Instance.PopPreManualRetryWindow();
						yield return new WaitUntil(() => { return Singleton<CommunicationController>.Instance.preRequestsAllSuccess; });
					}
				}
			}
		}
		if (OnStageObjectiveAchieved != null)
			OnStageObjectiveAchieved(this);

		yield break;
	}

    public void SetAutoFinishStage(bool autoFinish)
    {
        autoFinishStage = autoFinish;
    }

	/// <summary>
	/// Builds each zone from either the override rect or the LevelZone default, transformed by this
	/// stage's transform.
	/// </summary>
	void InitZone()
    {
        if (useOverrideBallZone)
        {
            ballZone = Rect2D.GetTransformedRect(overrideBallZone, this.transform);
        }
        else
        {
            ballZone = Rect2D.GetTransformedRect(LevelZone.ballZone, this.transform);
        }

        if (useOverrideMainZone)
        {
            mainZone = Rect2D.GetTransformedRect(overrideMainZone, this.transform);
        }
        else
        {
            mainZone = Rect2D.GetTransformedRect(LevelZone.mainZone, this.transform);
        }

        if (enableZombieAttackZone)
        {
            zombieAttackZone = Rect2D.GetTransformedRect(zombieAttackZone, transform);
        }
    }

    protected virtual void HandleOnBattleBegan()
    {
        BeginBattle();
    }

    protected virtual void HandleOnBattleResultPageShown(int curLevel)
    {

    }

    /// <summary>
    /// Only waves of later phases are ignored. Any pending wave of the current phase or an earlier
    /// one blocks the early phase change.
    /// </summary>
    bool AllZombieWavesOfCurrentPhaseCleared
    {
        get
        {
            for (int i = 0; i < zombieWaves.Count; ++i)
            {
                var wave = zombieWaves[i];
                if (wave.phase <= currentPhase)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Empowers every living, non-prop enemy that has effects and is not already furious. Enemies
    /// above 5000 max HP and dead enemies are skipped. Health is set to max(2, MaxHP / 7), so 700
    /// becomes 100 and 7 becomes 2. Effects whose sender is null or not a zombie are removed before
    /// fury is added. The whole pass runs in one frame before the single yield.
    /// </summary>
    protected System.Collections.IEnumerator EnterFuryCoroutine()
    {
        for (int i = 0; i < alivedZombies.Count; ++i)
        {
            var zombie = alivedZombies[i];

            if (zombie != null)
            {
                if (zombie.CompareTag(GlobalSettings.tag_prop))
                {
                    continue;
                }

                var effectable = zombie.GetComponent<IEffectable>();
                if (effectable != null && effectable.GetEffect(BattleEffectName.fury) == null)
                {
                    var health = zombie.GetComponent<IHealth>();
                    if (health.MaxHP > 5000)
                    {
                        continue;
                    }

                    if (health.IsDead)
                    {
                        continue;
                    }

                    health.CurrentHP = Mathf.Max(2, health.MaxHP / 7);
                    var e = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.fury, zombie.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance());
                    effectable.KillAll((BattleEffect be) => { return be.Sender == null || !be.Sender.IsZombie; });
                    effectable.Add(e, false);
                }
            }
        }

        yield return null;
    }

    #region Event Handlers
    /// <summary>
    /// Handles only the current stage and senders on the enemy or character layer. It removes the
    /// sender and any destroyed entries. In normal and weekly modes, each removal rechecks the
    /// early phase change and the objective.
    /// </summary>
    protected virtual void HandleOnDamagableObjectDisappear(DamagableLogic sender)
    {
        if (SingleInstance<BattleController>.Instance.CurrentStageId == index)
        {
            if ((1<<sender.gameObject.layer).HasLayer(GlobalSettings.enemyLayer|GlobalSettings.characterLayer))
            {
                for (int i = 0; i < alivedZombies.Count; ++i)
                {
                    var zombie = alivedZombies[i];
                    // Unity's == treats destroyed objects as null, so stale entries are removed
                    // here as well. The i-- keeps the loop from skipping the element that moves
                    // into the freed slot.
                    if (zombie == sender.gameObject || zombie == null)
                    {
                        alivedZombies.RemoveAt(i--);

                        if (CurrentLevelMode == LevelMode.normal || CurrentLevelMode == LevelMode.weekly)
                        {
                            if (targetLowEnemyThreshold >= 0 && alivedZombies.Count <= targetLowEnemyThreshold && currentPhase < targetPhase)
                            {
                                if (AllZombieWavesOfCurrentPhaseCleared)
                                {
                                    EnterPhase(targetPhase);
                                }
                            }

                            if (alivedZombies.Count == 0 && zombieWaves.Count == 0)
                            {
                                BroadcastOnObjectiveAchievedEvent();
                            }
                        }
                    }
                }

				// count specific zombies (zombieRush) if these are available
                var finalRushEnemyAmount = 0;
				var finalRushRemainderZombies = 0;

                // The final-rush limit for phase n is entry n - 1. It stays 0, meaning no rush,
                // when the array is missing, shorter than the phase, or the stage has not started
                // a phase.
                if (null != currentData.finalRushEnemyAmountThreshold && currentPhase > 0 && currentData.finalRushEnemyAmountThreshold.Length >= currentPhase && currentData.finalRushEnemyAmountThreshold.Length > 0)
                {
                    finalRushEnemyAmount = currentData.finalRushEnemyAmountThreshold[currentPhase - 1];
                }

                if (finalRushEnemyAmount > 0)
                {
                    for (int i = 0; i < zombieWaves.Count; ++i)
                    {
						var zombieWave = zombieWaves[i];
						if (zombieWave.phase == currentPhase)
						{
							finalRushRemainderZombies++;
						}
					}

                    // The rush starts only when no wave of the current phase is pending and 1 to
                    // limit enemies remain. For example, with a limit of 3, two survivors trigger
                    // fury but zero do not.
                    if (finalRushRemainderZombies == 0 && alivedZombies.Count <= finalRushEnemyAmount && alivedZombies.Count > 0)
                    {
                        //final rush only once per phase
                        currentData.finalRushEnemyAmountThreshold[currentPhase - 1] = 0;

						{
							StartCoroutine(EnterFuryCoroutine());
						}
					}
                }
            }
        }
    }

    /// <summary>
    /// Waves report through a static event, so only waves whose LevelID matches this stage are
    /// handled.
    /// </summary>
    protected virtual void ZombieWave_OnZombieWaveCompleted(ZombieWave wave)
    {
        if (wave.LevelID == index)
        {
            RemoveZombieWave(wave);
        }
    }

    protected virtual void ZombieWave_OnZombieWaveAdded(ZombieWave wave)
    {
        if (wave.LevelID == index)
        {
            AddZombieWave(wave);
        }
    }

    /// <summary>
    /// Clears the finished stage, sets the prologue tutorial flag once for that stage name, and
    /// stops the phase countdown in Update.
    /// </summary>
    protected virtual void HandleOnLevelFinished(int finishedLevel)
    {
        if (index == finishedLevel)
        {
            ClearStage();


            if(                              !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel
                && stageName.Equals("Prologue_Ultimate_01"))
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel = true;
            }


            if(stageStarted)
            {
                stageStarted = false;
            }
        }
    }

    /// <summary>
    /// After 0.75 s it turns the first two children back on, undoing BeginBattle. The arrived stage
    /// then shows its next-level objects and raises OnNextLevelHiddenObjectsShown, while the
    /// following stage hides them.
    /// </summary>
    private IEnumerator DelayEnableNextLevelCoroutine(int curLevel)
    {
        yield return new WaitForSeconds(0.75f);

        for (int i = 0; i < 2; i++)
        {
            this.transform.GetChild(i).gameObject.SetActive(true);
        }
        if (index == curLevel)
        {
            ToggleNextLevelHiddenObjects(true);
            if (OnNextLevelHiddenObjectsShown != null)
            {
                OnNextLevelHiddenObjectsShown(this);
            }
        }
        else
        {
            ToggleNextLevelHiddenObjects(false);
        }
    }

    protected virtual void HandleOnGoToNextStage(int curLevel)
    {
        // Only the arrived stage and the one after it react. For example, curLevel 4 wakes stages
        // 4 and 5.
        if (index >= curLevel && index <= curLevel + 1)
        {
            StartCoroutine(DelayEnableNextLevelCoroutine(curLevel));
        }
    }
    #endregion
    /// <summary>
    /// Draws from the untransformed source rects, each placed by this transform, so zones show in
    /// the editor before Initialize runs.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!drawGizmos)
        {
            return;
        }

        if (useOverrideMainZone)
        {
            DrawLevelZoneGizmos(overrideMainZone, Color.blue);
        }
        else
        {
            DrawLevelZoneGizmos(LevelZone.mainZone, Color.blue);
        }

        if (useOverrideBallZone)
        {
            DrawLevelZoneGizmos(overrideBallZone, Color.white);
        }
        else
        {
            DrawLevelZoneGizmos(LevelZone.ballZone, Color.white);
        }

        if (enableZombieAttackZone)
        {
            DrawLevelZoneGizmosFilled(zombieAttackZone,Color.red);
        }
    }

    void DrawLevelZoneGizmos(Rect2D _rect, Color color)
    {
        var rect = Rect2D.GetTransformedRect(_rect, this.transform);
        Gizmos.color = color;
        Gizmos.DrawLine(rect.leftBottomPoint, rect.leftTopPoint);
        Gizmos.DrawLine(rect.leftTopPoint, rect.RightTopPoint);
        Gizmos.DrawLine(rect.RightTopPoint, rect.RightBottomPoint);
        Gizmos.DrawLine(rect.RightBottomPoint, rect.leftBottomPoint);
        Gizmos.color = Color.white;
    }

    /// <summary>
    /// The cube is centred between two opposite corners and sized by the untransformed width along
    /// x and height along z, 0.1 units thick.
    /// </summary>
    void DrawLevelZoneGizmosFilled(Rect2D _rect, Color color)
    {
        var rect = Rect2D.GetTransformedRect(_rect, this.transform);
        Gizmos.color = color;
        Gizmos.DrawCube((rect.leftBottomPoint + rect.RightTopPoint) / 2, new Vector3(_rect.width, 0.1f, _rect.height));
        Gizmos.color = Color.white;
    }
}

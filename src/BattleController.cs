/*
 * Runs a single battle from setup to result. Initalize, run as a coroutine, finds the ship, cannon
 * and camera, builds global zombie attribute modifiers from the level data, and loads or generates
 * the stage list. It then hands over to StartBattle, which resets the counters, creates challenges
 * and level mods, and starts the first stage. Play moves through the State values: StartStage sets
 * inStage, PassStage moves to clearStage, CompleteStageCoroutine leads into GoToNextStage and its
 * betweenStage, and WinBattle, LoseBattle, LoseBattleAndNoRevive and the player-killed handler end
 * in battleOver. Static events and static callback lists announce these steps, and the handlers
 * hooked in OnEnable feed kills, skills and ball losses back into the public counters.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine.EventSystems;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine.Events;

/// <summary>
/// Other code, including this class itself, reaches the controller through
/// SingleInstance&lt;BattleController&gt;.Instance, so one live controller per battle is assumed.
/// </summary>
public class BattleController : SingleInstance<BattleController>
{
    /// <summary>
    /// Code here only compares currentState for equality with these values, so their order carries
    /// no meaning.
    /// </summary>
    public enum State
    {
        initializing,
        inStage,
        clearStage,     // clear a stage, waiting for the coming movie played, then enter next stage
        betweenStage,   // ship start moving to next stage
        battleOver
    }

    /// <summary>
    /// none means a stage is still undecided. InitStage and ReviveHeroInSitu reset it to none, and
    /// the end-of-battle paths set lose or win.
    /// </summary>
    public enum Result
    {
        none,
        lose,
        win
    }

    /// <summary>
    /// These lists are called right after the matching static events, with the same arguments.
    /// Being static, they outlive this component, and nothing in this class empties them.
    /// </summary>
    public static List<Action<int>> OnStageStartCallbackList = new List<Action<int>>();
    public static List<Action<int>> OnStageFinishedCallbackList = new List<Action<int>>();
    public static List<Action<int, bool>> OnBattleOverCallbackList = new List<Action<int, bool>>();
    public static List<Action<int>> OnEnterStrategyModeCallbackList = new List<Action<int>>();
    public static List<Action<int>> OnExitStrategyModeCallbackList = new List<Action<int>>();

    /// <summary>
    /// The protected constructor keeps outside code from calling new on this singleton component.
    /// </summary>
    protected BattleController()
    {
    }

    #region Global Variables

    #region Force Disables
    /// <summary>
    /// LoseBattleAndNoRevive sets this to true in the same step that zeroes the video and gem
    /// revive counts.
    /// </summary>
    public bool forceNoRevive
    {
        get;
        set;
    }

    /// <summary>
    /// While true, PauseOnApplicationDefocus will not pause the battle, so Escape and focus loss
    /// are both ignored.
    /// </summary>
    public bool forceHideGenericUI
    {
        get;
        set;
    }
    #endregion

    /// <summary>
    /// Backing field for CurrentBattleState. Most transition methods guard on it; PassStage, for
    /// example, does nothing outside inStage.
    /// </summary>
    private State currentState;
    private Result currentBattleResult;
    private LevelMode currentLevelMode;

    // Controller Reference
    private PinballGameLogic _mainBall;
    /// <summary>
    /// Filled lazily. If no ball is stored, it follows the current player's hero to its HeroLogic
    /// ball. A NullReferenceException anywhere on that chain is swallowed and null is returned, so
    /// callers must null-check. SetMainballTo_OnBallSpawned replaces the value whenever a
    /// non-clone, player-tagged ball activates.
    /// </summary>
    public PinballGameLogic MainBall
    {
        get
        {
            if (_mainBall == null)
            {
                try
                {
                    _mainBall = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
                }
                catch (System.NullReferenceException)
                {

                }
            }
            return _mainBall;
        }

        set
        {
            _mainBall = value;
        }
    }

    /// <summary>
    /// True between PauseBattle and UnpauseBattle. Both methods test it first, so calling either
    /// one twice in a row does nothing the second time.
    /// </summary>
    private bool gamePaused = false;

    // Level related variables

    public int currentStageId;

    /// <summary>
    /// Whole seconds of battle. CurrentBattleTime refreshes it until the state is battleOver, and
    /// from then on the stored value is returned unchanged.
    /// </summary>
    private int curBattleTime = 0;
    private int lastBattleTime = 0;

    private ScenesGroup sceneGroup;

    /// <summary>
    /// The stage list in this battle
    /// </summary>
    /// <value>The stages.</value>
    private List<LevelLogic> stages;

    // Gameplay related variables

    private ShipLogic ship;
    /// <summary>
    /// Found with FindObjectOfType in Initalize. LockCannon, UnlockCannon, RetrieveBall and the
    /// hero-switch handler all call straight into it.
    /// </summary>
    private CannonLogic cannon;
    private CameraLogic cameraLogic;

    /// <summary>
    /// The level data given to Initalize. Difficulty, mode, challenge lists, mod lists, revive
    /// flags and star parameters are all read from it later.
    /// </summary>
    private DynamicLevelGenerationData dynamicLevelGenerationData;
    /// <summary>
    /// Set in OnApplicationQuit so that QuitBattleCoroutine skips its pool and object cleanup while
    /// the application is closing.
    /// </summary>
    private bool isApplicationQuit;

    /// <summary>
    /// Counts down in Update with scaled time, so it stops while paused and runs slowly in
    /// strategy-mode slow motion.
    /// </summary>
    private float retrieveBallCooldownTimer;
    /// <summary>
    /// Counts down with unscaled time, so pause and slow motion do not hold it back.
    /// </summary>
    private float switchHeroCooldownTimer;
    /// <summary>
    /// Divisor for RetrieveBallCooldownProcess. EnterRetrieveBallCooldown overwrites it each time,
    /// so the ratio is always relative to the most recent cooldown started.
    /// </summary>
    private float retrieveBallCooldown = 4f;
    private float switchHeroCooldown = 5f;

    // Battle statistics
    public int numberOfDeathsAndRevives;
    /// <summary>
    /// Raised once per DamagableHeroLogic.OnHeroDead event and passed into the level-complete quest
    /// updates.
    /// </summary>
    public int currentHeroDeaths;
    /// <summary>
    /// The total and per-stage skill counts are both raised in
    /// HeroSpellCaster_OnHeroCastSkillFinished, and only when a cast begin was seen first.
    /// </summary>
    public int skillUsesTotal;
    public int skillUsesStage;
    public int damageDealt;
    public int totalDamageCountReceived;
    public int totalDamageReceived;
    /// <summary>
    /// Raised for destroyed props only when the state is not betweenStage.
    /// </summary>
    public int propsDestroyed;
    /// <summary>
    /// Raised when the main ball goes out of bounds during inStage; balls that are not the main
    /// ball leave it unchanged.
    /// </summary>
    public int ballLossRetrieve;
    /// <summary>
    /// Set in Initalize to 1 plus the event bonus for item drop chance; dropAmountMultiplier is set
    /// the same way from the drop-amount bonus.
    /// </summary>
    public float dropRateMultiplier;
    public float dropAmountMultiplier;
    public int accuracyHits;
    public int accuracyMisses;
    public int directShoot;
    public int flipperPresses;

    /// <summary>
    /// Update adds each frame's rate to fpsSum and raises frames by one, so fpsSum / frames gives
    /// the average frame rate since Awake.
    /// </summary>
    private float fpsSum;
    private int frames;

    // Audio
    public AudioClip[] ballLoss1;
    public AudioClip[] ballLoss2;
    public AudioClip[] ballRetrieve;
    public AudioClip[] playerHasEnoughEnergy;
    /// <summary>
    /// The AudioSource on this object, fetched in Awake. Each play* method sends its clip array
    /// through this one source.
    /// </summary>
    private AudioSource m_Audio;

    /// <summary>
    /// Sum of the base score of each zombie killed. updateQuestsAndStats passes it to the
    /// score-type level-complete quest.
    /// </summary>
    private int levelScore;
    /// <summary>
    /// Cached ID of the global shader int show_element. Strategy mode sets it to 1 on entry and
    /// back to 0 on exit.
    /// </summary>
    private int shader_var_showelement;

    [Header("Reference to managers")]
    public HeroFeverManager feverManager;
    public HeroPowerUpManager powerupManager;
    public MainLightLogic mainLight;
    public SkyboxManager skyboxManager;
    public ComboManager comboManager;
    public GameObjectPool gameObjectPool;

    /// <summary>
    /// Initalize adds one for normal difficulty when the level data allows a free revive. Boss
    /// stages, and some modes in the player-killed handler, set it back to 0.
    /// </summary>
    public int freeReviveTime;
    public bool gotNewSoloBadge;
    public bool inTutorial;
    public bool isDisableSkillHint;
    public bool isImmortal;
    public bool forbidStrategy;
    public LevelStarRatingLogic starRatingLogic;
    /// <summary>
    /// Built in StartBattle and cleared in OnDisable. The end-of-battle methods loop over it, so
    /// they rely on StartBattle having run first.
    /// </summary>
    public List<LevelChallenge> challenges;
    public List<LevelChallenge> levelMods;

    public bool LastPinballOnGround;
    public Vector3 LastPinballPosition;
    public Vector3 LastPinballVelocity;

    /// <summary>
    /// Created in Awake with a base value of 1.
    /// </summary>
    public CustomAttribute zombieDamageMultiplier;
    [HideInInspector]
    public bool zombieRangedProjectileReduction;
    [HideInInspector]
    public int zombieDefenseReduction;
    [HideInInspector]
    public float fatalHealthThreshold;
    [HideInInspector]
    public int additionalEnergyDropThreshold;

    /// <summary>
    /// The four global zombie modifiers are built in Initalize from extraZombieAttributeMultiplier
    /// and stay null until it runs.
    /// </summary>
    private AttributeModifier globalZombieHpMod;
    private AttributeModifier globalZombieAttackMod;
    private AttributeModifier globalZombieElemAttackMod;
    private AttributeModifier globalZombieMovespeedMod;

    [HideInInspector]
    public int additionalEnergyDropAmountModifier;
    [HideInInspector]
    public bool hasConstantBallForce;
    [HideInInspector]
    public bool hasConstantZombieForce;
    [HideInInspector]
    public bool unlockZombieHorizontalPositionConstraints;
    [HideInInspector]
    public bool keepPinballVelocityInSlowMotion;
    [HideInInspector]
    public bool unlockPinballVerticalPositionConstraints;
    [HideInInspector]
    public bool addBounceForceToPinball;
    [HideInInspector]
    public float additionalFalldownTime;
    [HideInInspector]
    public bool canUseFlipperOnCannonActivated;

    /// <summary>
    /// Base values for CounterDamageMultiplier and BullsEyeDamageMultiplier, which Awake creates
    /// from them.
    /// </summary>
    public const float counterAttack_damageMultiplier = 2f;
    public const float bullseyeAttack_damageMultiplier = 3f;
    public CustomAttribute CounterDamageMultiplier;
    public CustomAttribute BullsEyeDamageMultiplier;

    public bool canSwitchHero = true;
    public bool canCastSkill = true;
    /// <summary>
    /// RewardRateMultiplier multiplies this by additionalRewardRateMultiplier.
    /// </summary>
    private float rewardRateMultiplier = 1f;
    /// <summary>
    /// The revive counts are set to 0 by StartStage on boss stages, by LoseBattleAndNoRevive, and
    /// in some modes by the player-killed handler.
    /// </summary>
    public int videoReviveTime = 1;
    public int gemReviveTime = 1;
    /// <summary>
    /// Initalize writes this into QualitySettings.shadowDistance.
    /// </summary>
    public int shadowDistance = 40;
    public float energyDropMultiplier = 1f;
    public float gemMultiplier = 1f;
    public float coinMultiplier = 1f;
    public int maxDroppableAmount_gold = 10000;
    public int maxDroppabelAmount_gem = 4;
    public bool isCannonAutomatic = true;
    /// <summary>
    /// Passed as the first argument of SlowMotionInstant when entering strategy mode, provided
    /// slowmotionInStrategyMode is true.
    /// </summary>
    public float strategyModeSlowMotionDegree = 0.1f;

    [HideInInspector]
    public float additionalRewardRateMultiplier = 1f;
    [HideInInspector]
    public float additionalExplosionRadiusMultiplier = 1f;
    [HideInInspector]
    public float fatalDamageMultiplier = 1f;
    [HideInInspector]
    public bool supportCounterAttack = true;
    [HideInInspector]
    public float zombieScaleMultiplier = 1f;
    [HideInInspector]
    public float zombieMaxScale = 99f;
    [HideInInspector]
    public float zombieMaxHpMultiplier = 1f;
    /// <summary>
    /// Scales every cooldown passed to EnterRetrieveBallCooldown; for example, 4 with 0.5 gives 2.
    /// </summary>
    [HideInInspector]
    public float retrieveBallIntervalMultiplier = 1f;
    [HideInInspector]
    public int pinballOutOfBoundDamageMultiplier = 1;
    [HideInInspector]
    public Vector3 constantBallForce = Vector3.zero;
    [HideInInspector]
    public Vector3 constantZombieForce = Vector3.zero;
    [HideInInspector]
    public float overrideZombieRigidbodyMass = -1f;
    [HideInInspector]
    public float pinballMaxVelocityMultipiler = 1f;
    [HideInInspector]
    public float pinballZAxisForceMultiplier = 1f;
    [HideInInspector]
    public float normalBounceStengthMultiplier = 1f;
    [HideInInspector]
    public float pinballVelocityOnFlippersMultiplier = 1f;
    [HideInInspector]
    public bool enablePinballDirectionIndicator = true;
    /// <summary>
    /// When false, strategy mode still sets the shader flag and raises its events, but time keeps
    /// its normal scale.
    /// </summary>
    [HideInInspector]
    public bool slowmotionInStrategyMode = true;
    [HideInInspector]
    public bool enableCannonBonus = true;

    #region public variabls
    /// <summary>
    /// Stage the battle starts from. Initalize lowers it to the last stage index when it is too
    /// large.
    /// </summary>
    public int FirstStageId
    {
        get;
        set;
    }
    #endregion

    /// <summary>
    /// Fraction of the switch cooldown still left, from 1 right after EnterSwitchHeroCooldown down
    /// to 0. For example, a 5-second cooldown with 2 seconds left gives 0.4.
    /// </summary>
    public float SwitchHeroCooldownProcess
    {
        get
        {
            return switchHeroCooldownTimer / switchHeroCooldown;
        }
    }

    /// <summary>
    /// Fraction of the retrieve cooldown still left; for example, a 4-second cooldown with 1 second
    /// left gives 0.25. AddRetrieveBallCooldown can push it above 1.
    /// </summary>
    public float RetrieveBallCooldownProcess
    {
        get
        {
            return retrieveBallCooldownTimer / retrieveBallCooldown;
        }
    }

    public bool GamePaused
    {
        get
        {
            return gamePaused;
        }
    }

    public int CurrentStageId
    {
        get
        {
            return currentStageId;
        }
    }

    /// <summary>
    /// Reads stages directly, so it can only be used after Initalize has assigned the stage list.
    /// </summary>
    public int TotalStageNum
    {
        get
        {
            return stages.Count;
        }
    }

    /// <summary>
    /// Index of the last stage; with 3 stages it is 2. CheckLevelObjective compares the current
    /// stage with it to choose between WinBattle and PassStage.
    /// </summary>
    public int FinalStageId
    {
        get
        {
            return TotalStageNum - 1;
        }
    }

    public List<LevelLogic> Stages
    {
        get
        {
            return stages;
        }
    }

    /// <summary>
    /// Stage before the current one. Returns null on stage 0 or when there are no stages; the list
    /// itself must already exist.
    /// </summary>
    public LevelLogic LastStage
    {
        get
        {
            if (stages.Count == 0)
            {
                return null;
            }
            if (currentStageId == 0)
            {
                return null; // There is no last stage.
            }
            else
            {
                return stages[currentStageId - 1];
            }
        }
    }

    /// <summary>
    /// Null when the list is missing or empty. Otherwise it indexes by currentStageId without a
    /// range check, so currentStageId must stay below stages.Count.
    /// </summary>
    public LevelLogic CurrentStage
    {
        get
        {
            if (stages == null || stages.Count == 0)
            {
                return null;
            }
            else
            {
                return stages[currentStageId];
            }
        }
    }

    /// <summary>
    /// On the final stage it returns the current stage rather than null; with 3 stages and
    /// currentStageId 2 it returns stages[2].
    /// </summary>
    public LevelLogic NextStage
    {
        get
        {
            if (stages.Count == 0)
            {
                return null;
            }

            if (currentStageId == stages.Count - 1)
            {
                return stages[currentStageId];
            }
            else
            {
                return stages[currentStageId + 1];
            }
        }
    }

    public int StartBattleTime
    {
        get
        {
            return startBattleTime;
        }
    }

    /// <summary>
    /// Returns 0 until StartBattle sets startBattleTime, which starts at -1. While the battle runs
    /// it recomputes whole seconds since the start: a start at 12 and Time.time 75.9 give 63. Once
    /// the state is battleOver it returns the value the end-of-battle methods stored.
    /// </summary>
    public int CurrentBattleTime
    {
        get
        {
            if (startBattleTime < 0)
            {
                curBattleTime = 0;
                return 0;
            }
            if (currentState != State.battleOver)
            {
                curBattleTime = (int)(Time.time - startBattleTime);
            }
            return curBattleTime;
        }
    }

    public int LastBattleTime
    {
        get
        {
            return lastBattleTime;
        }
    }

    public ScenesGroup GetSceneGroup
    {
        get
        {
            return sceneGroup;
        }
    }

    public Result CurrentBattleResult
    {
        get
        {
            return currentBattleResult;
        }
    }

    public bool IsBattleBegan
    {
        get;
        set;
    }

    public LevelDifficulty CurrentDifficulty
    {
        get;
        set;
    }

    public bool InCinematic
    {
        get;
        set;
    }

    public bool InStrategyMode
    {
        get;
        set;
    }

    public CannonLogic Cannon // This object hold everything about the cannon
    {
        get
        {
            return cannon;
        }
    }

    public ShipLogic Ship // This object hold everything about the ship
    {
        get
        {
            return ship;
        }
    }

    public GameObject ShipStim // Where every thing should be stimulated to
    {
        get
        {
            return ship.shipStimPoint;
        }
    }

    public CameraLogic CameraLogic // This is the brain of camera position and movement control logic.
    {
        get
        {
            return cameraLogic;
        }
    }

    /// <summary>
    /// The public setter changes the state without any of the side effects of the transition
    /// methods; ReviveHeroInSitu uses it alongside its own direct assignment.
    /// </summary>
    public State CurrentBattleState
    {
        get
        {
            return currentState;
        }

        set
        {
            currentState = value;
        }
    }

    public LevelMode CurrentLevelMode
    {
        get
        {
            return currentLevelMode;
        }
    }

    /// <summary>
    /// Set true by the cast-begin handler and false by the cast-finished handler. While true,
    /// PauseOnApplicationDefocus will not pause.
    /// </summary>
    public bool IsHeroCastingSpell
    {
        get;
        set;
    }

    public bool InBonusLevel
    {
        get;
        set;
    }

    public int ZombiesKilledAmount
    {
        get;
        set;
    }

    public int EliteKilledAmount
    {
        get;
        set;
    }

    public int MasterKilledAmount
    {
        get;
        set;
    }

    public DynamicLevelGenerationData CurrentDynamicLevelGenerationData
    {
        get
        {
            return dynamicLevelGenerationData;
        }
    }

    /// <summary>
    /// StartBattle resets this to gold 0 and gems 0.
    /// </summary>
    public Dictionary<ItemType, int> LevelBank
    {
        get;
        set;
    }

    /// <summary>
    /// WinBattle sets this true only when online and only if the current level was not finished
    /// before.
    /// </summary>
    public bool PickedLevelCompleteReward
    {
        get;
        set;
    }

    /// <summary>
    /// For example, a base of 1 and an additional 1.5 give 1.5.
    /// </summary>
    public float RewardRateMultiplier
    {
        get
        {
            return rewardRateMultiplier * additionalRewardRateMultiplier;
        }
    }

    /// <summary>
    /// Raised by cinematics, mini stages and the end of a battle. ExitCinematic and ExitMiniStage
    /// both clear it whoever set it.
    /// </summary>
    public bool PauseZombieBehavior
    {
        get;
        set;
    }

    public bool showZombieHpBarInLowHp
    {
        get;
        set;
    }

    public AttributeModifier GlobalZombieHpMod
    {
        get
        {
            return globalZombieHpMod;
        }
    }

    public AttributeModifier GlobalZombieAttackMod
    {
        get 
        {
            return globalZombieAttackMod;
        }
    }

    public AttributeModifier GlobalZombieElemAttackMod
    {
        get 
        {
            return globalZombieElemAttackMod;
        }
    }

    public AttributeModifier GlobalZombieMovespeedMod
    {
        get 
        {
            return globalZombieMovespeedMod;
        }
    }

    public bool ignoreRainyEffectOnBall
    {
        get;
        set;
    }

    public float extraElementalRelationEffect
    {
        get;
        set;
    }

    public bool useDebugToWin
    {
        get;
        set;
    }
    #endregion

    #region Events
    /// <summary>
    /// Called with the new paused flag, and only when PauseBattle or UnpauseBattle actually changes
    /// the state.
    /// </summary>
    public static event Action<bool> OnBattlePaused;
    public static event Action OnBattleBegan;
    /// <summary>
    /// Raised from InitStage with the stage index, after the stage's EnterStage has run.
    /// </summary>
    public static event Action<int> OnEnterNextStage;
    public static event Action<int> OnStageStart;
    public static event Action<int> OnStageFinished; // Happens when player passes a stage, before entering the next stage
    public static event Action<int> OnGoToNextStage; // After the fading screen of going to next stage
    public static event Action<int, bool> OnBattleOver; // true for player wins the battle, otherwise loses
    public static event Action OnBattleQuit;
    /// <summary>
    /// Raised with the stage index whenever a ball that is not a clone disappears.
    /// </summary>
    public static event Action<int> OnAllBallDisappear;

    public static event Action<int> OnEnterStrategyMode;
    public static event Action<int> OnExitStrategyMode;
    public static event Action<int> OnEnterCinematic;
    public static event Action<int> OnExitCinematic;
    #endregion


    /// <summary>
    /// Each of the eleven handlers added here is removed again in OnDisable.
    /// </summary>
    void OnEnable()
    {
        LevelLogic.OnStageObjectiveAchieved += CheckLevelObjective;
        Player.OnPlayerKilled += HandleOnPlayerKilled;
        PinballGameLogic.OnBallActivated += SetMainballTo_OnBallSpawned;
        PinballGameLogic.OnBallDisappear += PinballGameLogic_OnBallDisappear;
        PinballGameLogic.OnBallOutOfBounds += PinballGameLogic_OnBallOutOfBounds;
        HeroSpellCaster.OnHeroCastSkillBegin += HeroSpellCaster_OnHeroCastSkillBegin;
        HeroSpellCaster.OnHeroCastSkillFinished += HeroSpellCaster_OnHeroCastSkillFinished;
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
        HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;

        DamagableHeroLogic.OnHeroDead += HandleOnHeroKilled;
        WallLogic.OnCastleWallHitByShip += HandleOnCastleWallHitByShip;
    }

    /// <summary>
    /// Leaves strategy mode first so slow motion is stopped. Then it stops tracking every challenge
    /// and level mod and drops both lists; the end-of-battle methods loop over these lists, so they
    /// cannot run afterwards.
    /// </summary>
    void OnDisable()
    {
        LevelLogic.OnStageObjectiveAchieved -= CheckLevelObjective;
        Player.OnPlayerKilled -= HandleOnPlayerKilled;
        PinballGameLogic.OnBallActivated -= SetMainballTo_OnBallSpawned;
        PinballGameLogic.OnBallDisappear -= PinballGameLogic_OnBallDisappear;
        PinballGameLogic.OnBallOutOfBounds -= PinballGameLogic_OnBallOutOfBounds;
        HeroSpellCaster.OnHeroCastSkillBegin -= HeroSpellCaster_OnHeroCastSkillBegin;
        HeroSpellCaster.OnHeroCastSkillFinished -= HeroSpellCaster_OnHeroCastSkillFinished;
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;

        DamagableHeroLogic.OnHeroDead -= HandleOnHeroKilled;
        WallLogic.OnCastleWallHitByShip -= HandleOnCastleWallHitByShip;

        ExitSlowMotionAndStrategyMode();

        if (challenges != null)
        {
            for(int i = 0; i < challenges.Count; ++i)
            {
                challenges[i].StopTracking();
                challenges[i] = null;
            }
            challenges = null;
        }

        if (levelMods != null)
        {
            for(int i = 0; i < levelMods.Count; ++i)
            {
                levelMods[i].StopTracking();
                levelMods[i] = null;
            }
            levelMods = null;
        }
    }

    /// <summary>
    /// Runs before Initalize. It caches the shader ID and sibling components, builds the damage
    /// multiplier attributes, and sets coin and gem multipliers to 1 plus the active event bonus,
    /// so a bonus of 0.5 gives 1.5.
    /// </summary>
    void Awake()
    {
        shader_var_showelement = Shader.PropertyToID("show_element");

        starRatingLogic = GetComponent<LevelStarRatingLogic>();
        m_Audio = GetComponent<AudioSource>();

        fpsSum = 0;
        frames = 0;

        zombieDamageMultiplier = new CustomAttribute(1);
        CounterDamageMultiplier = new CustomAttribute(counterAttack_damageMultiplier);
        BullsEyeDamageMultiplier = new CustomAttribute(bullseyeAttack_damageMultiplier);

		coinMultiplier = 1f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.CoinDropRate);
		gemMultiplier = 1f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.GemDropRate);
    }

    // Update is called once per frame
    void Update()
    {
        // 1 / unscaledDeltaTime is this frame's rate, so 0.02 seconds gives 50. Unscaled time
        // keeps the rate meaningful during pause and slow motion.
        fpsSum += 1 / Time.unscaledDeltaTime;
        frames++;

        // Once the timer reaches or passes 0, the else branch pins it at exactly 0, including
        // after AddRetrieveBallCooldown pushes it negative.
        if (retrieveBallCooldownTimer > 0)
        {
            retrieveBallCooldownTimer -= Time.deltaTime;
        }
        else
        {
            retrieveBallCooldownTimer = 0;
        }

        // Uses unscaled time, so the hero-switch cooldown keeps running through pause and slow
        // motion.
        if (switchHeroCooldownTimer > 0)
        {
            switchHeroCooldownTimer -= Time.unscaledDeltaTime;
        }
        else
        {
            switchHeroCooldownTimer = 0;
        }

        // Pressing ESC to pause or unpause
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape presses within 0.5 seconds of the last handled one are ignored, so a fast
            // double press does not pause and then unpause at once.
            if (Time.realtimeSinceStartup - lastPressEscapeTime > responseToEscapeButtonInterval)
            {
                lastPressEscapeTime = Time.realtimeSinceStartup;

                if (gamePaused == false)
                {
                    // Pausing goes through PauseOnApplicationDefocus, so Escape cannot pause
                    // outside inStage, in cinematics, dialogs or spell casts. Unpausing has no
                    // such checks.
                    PauseOnApplicationDefocus();
                }
                else
                {
                    UnpauseBattle();
                }
            }
        }
    }

    /// <summary>
    /// Losing focus pauses under the same conditions as Escape; regaining focus does not unpause.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            PauseOnApplicationDefocus();
        }
    }

    /// <summary>
    /// Pauses without the usual checks and sets isApplicationQuit so that a later
    /// QuitBattleCoroutine skips its cleanup.
    /// </summary>
    void OnApplicationQuit()
    {
        if (!Singleton<GlobalGameController>.Instance.offlineMode)
        {
        }
        PauseBattle();

        isApplicationQuit = true;
    }

    /// <summary>
    /// Initials all objects of this battle. By given levelIDs in the part of loading all stages, and starts to play from specific stage.
    /// </summary>
    /// <returns>The initalize.</returns>
    /// <param name="_startStageId">Start stage identifier.</param>
    public IEnumerator Initalize(DynamicLevelGenerationData dynamicLevelData, int _startStageId = 0)
    {
        // Must run as a coroutine before any stage code. The level data is stored first because
        // the next lines read it back through CurrentDynamicLevelGenerationData.
        dynamicLevelGenerationData = dynamicLevelData;
        // Only this battle's win gives the level's XP.
        Singleton<PlayFabManager>.Instance.levelXPs = null;

        LevelPointProgressData lpd = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        StarRatingDynamicParameters starRaingParam = CurrentDynamicLevelGenerationData.starRatingParameters;
        // Only level ids below 200, or from 300 up to 899, in normal mode get their star
        // thresholds replaced by the three standard scores. Other levels keep the thresholds from
        // the level data.
        if (lpd != null && (lpd.id < 200 || lpd.id >= 300 && lpd.id < 900))
        {
            if (dynamicLevelGenerationData.levelMode == LevelMode.normal)
            {
                starRaingParam.thresholds = new List<float>() { LevelStarRatingLogic.STANDARD_SCORE_1, LevelStarRatingLogic.STANDARD_SCORE_2, LevelStarRatingLogic.STANDARD_SCORE_3 };
            }
        }
        starRatingLogic.parameters = starRaingParam;

        FirstStageId = _startStageId;

        currentLevelMode = dynamicLevelData.levelMode;

        // A failed lookup for the ship or cannon only logs an error; the coroutine carries on.
        ship = FindObjectOfType<ShipLogic>();
        if (ship == null)
        {
            Debug.LogError("Cannot find GameObject Ship");
        }

        cannon = FindObjectOfType<CannonLogic>();
        if (cannon == null)
        {
            Debug.LogError("Cannot find Cannon Logic");
        }

        cameraLogic = FindObjectOfType<CameraLogic>();

        // The pre-battle save is skipped when offline and in guest mode.
        if (!Singleton<GlobalGameController>.Instance.offlineMode && !Singleton<PlayFabManager>.Instance.isGuestMode)
        {
            Singleton<CommunicationController>.Instance.SaveDataPrebattle();
        }

        QualitySettings.shadowDistance = shadowDistance;

        //Load specified level
        LoadingPage loadingPage = Singleton<UIGlobalCanvas>.Instance.loadingPage;
        loadingPage.AddProgress(0.2f);
        
        CurrentDifficulty = dynamicLevelGenerationData.fixedDifficulty;
        // Solo difficulty sets the zombie HP multiplier that gets folded into hpMultiplier below.
        if (CurrentDifficulty == LevelDifficulty.solo)
        {
            zombieMaxHpMultiplier = GlobalSettings.zombieHpMultiplierInSolo;
        }
        // If difficulty is normal and freeRevive is enabled, give an extra free revive.

        if (dynamicLevelGenerationData.freeRevive && (CurrentDifficulty == LevelDifficulty.normal))
        {
		    freeReviveTime += 1;
        }

        // Each buff is 1 + m·k·log10(REF / (10·m)) for a level multiplier m above 0, with k = 1
        // for HP, 0.65 for attack and element, and 0.2 for speed. An m of 0 or less gives exactly
        // 1. If m = 0.5 and each REF were 50, log10(50 / 5) = 1, so HP gets 1.5, attack and
        // element 1.325, and speed 1.1.
        float globalAttributeMultiplier = dynamicLevelGenerationData.extraZombieAttributeMultiplier;
        float hpMultiplier = globalAttributeMultiplier > 0 ? globalAttributeMultiplier * Mathf.Log10(GlobalSettings.GLOBAL_BUFF_HP_REFMULTIPLIER_MAX / (globalAttributeMultiplier * 10)) : 0;
        hpMultiplier += 1;
        // Only HP is then scaled by zombieMaxHpMultiplier; for example, 1.5 × 2 gives 3.
        hpMultiplier *= zombieMaxHpMultiplier;

        float atkMultiplier = globalAttributeMultiplier > 0 ? globalAttributeMultiplier * 0.65f * Mathf.Log10(GlobalSettings.GLOBAL_BUFF_ATK_REFMULTIPLIER_MAX / (globalAttributeMultiplier * 10)) : 0;
        atkMultiplier += 1;

        float elemMultiplier = globalAttributeMultiplier > 0 ? globalAttributeMultiplier * 0.65f * Mathf.Log10(GlobalSettings.GLOBAL_BUFF_ELEM_REFMULTIPLIER_MAX / (globalAttributeMultiplier * 10)) : 0;
        elemMultiplier += 1;

        float speedMultiplier = globalAttributeMultiplier > 0 ? globalAttributeMultiplier * 0.2f * Mathf.Log10(GlobalSettings.GLOBAL_BUFF_SPEED_REFMULTIPLIER_MAX / (globalAttributeMultiplier * 10)) : 0;
        speedMultiplier += 1;
        // Speed is capped by maxGlobalBuffOfMovementSpeedMultiplier. HP, attack and element have
        // no cap here.
        speedMultiplier = Mathf.Min(speedMultiplier, GlobalSettings.maxGlobalBuffOfMovementSpeedMultiplier);

        Debug.LogFormat("Global buff\nBase: {0}\nHp: {1}\nAtk: {2}\nElem: {3}\nSpeed: {4}", 1 + dynamicLevelData.extraZombieAttributeMultiplier, hpMultiplier, atkMultiplier, elemMultiplier, speedMultiplier);

        // The factors are wrapped as LinearMultiplication modifiers and exposed through the
        // GlobalZombie*Mod properties for zombie code to apply.
        globalZombieHpMod = new AttributeModifier(hpMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        globalZombieAttackMod = new AttributeModifier(atkMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        globalZombieElemAttackMod = new AttributeModifier(elemMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        globalZombieMovespeedMod = new AttributeModifier(speedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);

        // Same pattern as the coin and gem multipliers in Awake: 1 plus the summed event bonus for
        // that drop stat.
        dropRateMultiplier = 1f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.ItemDropChance);
        dropAmountMultiplier = 1f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.ItemDropAmount);

        // The fast shadow quality setting turns off shadows on the main directional light.
        if (GlobalGameController.MyShadowQuality == GlobalGameController.ShadowQuality.fast)
        {
            SingleInstance<BattleController>.Instance.mainLight.mainDirectionalLight.shadows = LightShadows.None;
        }

        // Every loaded scene other than BattleScene is added to the scene group, whose stage list
        // becomes this controller's stages.
        sceneGroup = FindObjectOfType<ScenesGroup>();

        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            Scene tmpScene = SceneManager.GetSceneAt(i);
            if (tmpScene.isLoaded && tmpScene.name != "BattleScene")
            {
                sceneGroup.Add(tmpScene);
            }
        }

        // Assigned before any generation. The loops below read sceneGroup.stages directly.
        stages = sceneGroup.stages;

        // When no stage scenes were loaded, LevelGenerator builds the stages from the level data,
        // and the coroutine waits until it finishes.
        if (sceneGroup.stages.Count == 0)
        {
            LevelGenerator levelGenerator = new LevelGenerator(sceneGroup);
            yield return StartCoroutine(levelGenerator.GeneateLevels(dynamicLevelGenerationData));
        }

        // Every stage is initialized up front, not only the first one.
        for (int i = 0; i < sceneGroup.stages.Count; ++i)
        {
            sceneGroup.stages[i].Initialize();
        }

        // Waits one frame, then waits for the zombie pool to cache the first stage's zombies
        // before the stage index is fixed.
        yield return null;
        yield return ZombiePool.Instance.StartCoroutine(ZombiePool.Instance.CreateZombieCachesForFirstStage());
        // Out-of-range start stages are lowered to the last one; a start of 5 with 3 stages
        // becomes 2.
        if (FirstStageId >= TotalStageNum)
        {
            FirstStageId = TotalStageNum - 1;
        }
        currentStageId = FirstStageId;

        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(Singleton<GlobalDayTimeController>.Instance.currentDayMoment, true);
        Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(0.99f);
        Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateInstantly();

        // The fade-out callback sets this flag, and WaitUntil holds the coroutine until then, so
        // StartBattle only begins after the screen has faded.
        bool isFadeOut = false;
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string param) =>
            {
                isFadeOut = true;
            });
        yield return new WaitUntil(() => { return isFadeOut; });

        yield return StartCoroutine(StartBattle());
    }
	
    /// <summary>
    /// Stays at -1 until StartBattle sets it after the first stage starts. CurrentBattleTime treats
    /// any negative value as not started.
    /// </summary>
    private int startBattleTime = -1;

    /// <summary> Start the battle and start fade, music, etc. </summary>
    private IEnumerator StartBattle()
    {
        // Moves the ship to the arrival point of the starting stage, resets the kill counters and
        // the level bank, and unloads unused assets before OnBattleBegan fires.
        ship.transform.position = CurrentStage.ShipArrivalPoint.position;
        Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(1);
        ZombiesKilledAmount = 0;
        EliteKilledAmount = 0;
        MasterKilledAmount = 0;

        LevelBank = new Dictionary<ItemType, int>()
        {
            {ItemType.gold, 0},
            {ItemType.gems, 0}
        };

        Resources.UnloadUnusedAssets();

        yield return null;
        // BattleController OnBattleBegan()
        if (OnBattleBegan != null)
        {
            OnBattleBegan();
        }
        IsBattleBegan = true;

        yield return new WaitForEndOfFrame();
        // Init challenge list
        challenges = new List<LevelChallenge>();
        // Challenges run for elite normal levels, weekly levels, or when forced, and only if the
        // data lists any. Each one tracks only when the level point data's c is 0, in weekly mode,
        // or with testAllTutorials on. Otherwise it is marked completedOnce and added without
        // tracking.
        if (((CurrentDifficulty == LevelDifficulty.elite && currentLevelMode == LevelMode.normal) || currentLevelMode == LevelMode.weekly || dynamicLevelGenerationData.forceRunChallenges) && dynamicLevelGenerationData.challengeDataList.Count > 0)
        {
            for (int i = 0; i < dynamicLevelGenerationData.challengeDataList.Count; ++i)
            {
                LevelChallengeData data = dynamicLevelGenerationData.challengeDataList[i];
                // Data for which GetChallengeInstance returns null is skipped.
                LevelChallenge challengeLogic = LevelChallenge.GetChallengeInstance(data);
                if (challengeLogic != null)
                {
                    if (Singleton<GlobalGameController>.Instance.currentLevelPointData.c == 0 || currentLevelMode == LevelMode.weekly || Singleton<GlobalGameController>.Instance.testAllTutorials)
                    {
                        challengeLogic.StartTracking();
                    }
                    else
                    {
                        challengeLogic.state = LevelChallenge.State.completedOnce;
                    }
                    challenges.Add(challengeLogic);
                }
            }
        }

        // Level mods and super level mods share one list, and every mod picked is tracked straight
        // away.
        levelMods = new List<LevelChallenge>();
        InitLevelMod(dynamicLevelGenerationData.levelModAmount, levelMods, dynamicLevelGenerationData.levelModList);
        InitLevelMod(dynamicLevelGenerationData.superLevelModAmount, levelMods, dynamicLevelGenerationData.superLevelModList);

        InitStage();

        yield return new WaitForEndOfFrame();

        // Fades in, waits 0.5 seconds, shows the stage intro, then starts the stage 2.5 seconds
        // later. The battle clock starts only after that, so intro time is not counted.
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
        yield return new WaitForSeconds(0.5f);
        SingleInstance<BattleUILogic>.Instance.ShowEnterStageUI();

        yield return new WaitForSeconds(2.5f);
        StartStage();

        startBattleTime = (int)Time.time;
        yield return null;
        SingleInstance<BattleUILogic>.Instance.transform.GetComponentInChildren<GamePausePanel>().Init();

    }

    /// <summary>
    /// Unlike Escape, this pauses without the PauseOnApplicationDefocus checks.
    /// </summary>
    public void TogglePauseBattle()
    {
        if (!gamePaused)
        {
            PauseBattle();
        }
        else
        {
            UnpauseBattle();
        }
    }

    /// <summary>
    /// Time scale recorded at the last pause, so UnpauseBattle can return to a slow-motion scale.
    /// </summary>
    float timeScaleBeforePauseBattle = 1;
    
    /// <summary>
    /// Records the current time scale, then calls SlowMotionInstant with 0 as its first argument
    /// and raises OnBattlePaused with true.
    /// </summary>
    public void PauseBattle()
    {
        if (gamePaused == false)
        {
            // Runs a full garbage collection while play is frozen.
            System.GC.Collect();
            timeScaleBeforePauseBattle = Time.timeScale;
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
            gamePaused = true;
            if (OnBattlePaused != null)
            {
                OnBattlePaused(gamePaused);
            }
        }
    }

    /// <summary>
    /// Stops slow motion, then reapplies the scale recorded at pause if that scale was below 1 and
    /// the time scale is still below 1. OnBattlePaused then fires with false.
    /// </summary>
    public void UnpauseBattle()
    {
        if (gamePaused == true)
        {
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            if (timeScaleBeforePauseBattle < 1 && Time.timeScale < 1)
            {
                SingleInstance<PinballUtility>.Instance.SlowMotionInstant(timeScaleBeforePauseBattle, 1e13f);
            }
            gamePaused = false;
            if (OnBattlePaused != null)
            {
                OnBattlePaused(gamePaused);
            }
        }
    }

    // Currently just reset relationship between cannon and ship, etc.
    public void InitStage()
    {
        // Clears the result, then lets the current stage enter before OnEnterNextStage fires. It
        // also runs when the ship hits a castle wall.
        currentBattleResult = BattleController.Result.none;

        CurrentStage.EnterStage();

        if (OnEnterNextStage != null)
        {
            OnEnterNextStage(currentStageId);
        }

    }

    /// <summary>
    /// Starts the stage.
    /// </summary>
    public void StartStage()
    {
        // Sets inStage and leaves any cinematic before the stage starts.
        currentState = State.inStage;
        ExitCinematic();

        //16.02.25 Revive wait for next stage
        if (CurrentStage.HasBoss)
        {
            // A boss stage removes every revive kind for the rest of the battle; nothing in this
            // class sets them back.
            videoReviveTime = 0;
            gemReviveTime = 0;
            freeReviveTime = 0;
        }

        // The event fires first, then the static callbacks, both with the stage index. The stage
        // itself starts and the cannon unlocks only after all listeners have run.
        if (OnStageStart != null)
        {
            OnStageStart(currentStageId);
        }
        for (int i = 0; i < OnStageStartCallbackList.Count; ++i)
        {
            OnStageStartCallbackList[i](currentStageId);
        }

        CurrentStage.StartStage();
        UnlockCannon();
    }

    private MiniStage currentMiniStage = null;

    /// <summary>
    /// Pauses zombies, moves the camera along x to the mini stage while keeping its y and z, then
    /// fades the screen out and straight back in.
    /// </summary>
    public void EnterMiniStage(MiniStage miniStage)
    {
        PauseZombieBehavior = true;
        currentMiniStage = miniStage;
        Vector3 cameraPos = cameraLogic.transform.position;
        cameraPos.x = miniStage.transform.position.x;

        cameraLogic.MoveTo(cameraPos, 1f);

        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string obj) => {
            Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
        });
    }

    /// <summary>
    /// Clears PauseZombieBehavior, even if a cinematic still wants zombies paused.
    /// </summary>
    public void ExitMiniStage()
    {
        PauseZombieBehavior = false;
        currentMiniStage = null;
    }

    /// <summary>
    /// Passing toggleGlobalVariable as false keeps zombies running; the movie mask, InCinematic and
    /// the event happen either way.
    /// </summary>
    public void EnterCinematic(MovieMaskStyle moveMaskStyle = MovieMaskStyle.normal, bool toggleGlobalVariable = true)
    {
        if (toggleGlobalVariable)
        {
            PauseZombieBehavior = true;
        }
        SingleInstance<PinballUtility>.Instance.CreateMovieMask(moveMaskStyle);
        InCinematic = true;

        if (OnEnterCinematic != null)
        {
            OnEnterCinematic(currentStageId);
        }
    }

    /// <summary>
    /// Always clears PauseZombieBehavior, whichever code set it.
    /// </summary>
    public void ExitCinematic()
    {
        PauseZombieBehavior = false;
        SingleInstance<PinballUtility>.Instance.DestroyMovieMask();
        InCinematic = false;

        if (OnExitCinematic != null)
        {
            OnExitCinematic(currentStageId);
        }
    }

    /// <summary>
    /// Pushes collected coins and gems, level-complete quests and statistics to the quest pool and
    /// PlayFab. LoseBattle calls it, and WinBattle calls it only when online. The level id falls
    /// back to 1 without level point data.
    /// </summary>
    private void updateQuestsAndStats()
    {
        int currentLevel = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 1 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

        Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins);
        Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds);

        Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gems_Collected, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds);
        Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gold_Collected, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins);
        Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(levelScore, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, levelCompleteQuest.completeType.score, CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed, ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty));
        Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(1, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, levelCompleteQuest.completeType.level, CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed, ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty));
        Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(currentLevel, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, levelCompleteQuest.completeType.specificLevels, CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed, ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty));

        List<StatisticUpdate> StatisticsList = new List<StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()); // Used for when player revives and not lost
        
        // For survival, the phase reached counts in full on a win and one less on a loss, so
        // losing in phase 5 records 4.
        if (currentLevelMode == LevelMode.survival)
        {
        	
			SingleInstance<BattleUILogic>.Instance.postBattlePanel.survivalPreviousScore = Singleton<Statistics>.Instance.getValue(Statistics.trackedStatistic.S_Highest_Survival_Score);

            int tempScoreParam = CurrentStage.CurrentPhase;
            if (CurrentBattleResult == Result.win)
            {
                tempScoreParam = (CurrentStage.CurrentPhase);
			}
			else
			{
                tempScoreParam = (CurrentStage.CurrentPhase - 1);
			}

			starRatingLogic.SettleScore();

            int score = 0;

			// The packed phase value is (phase + 100 × tier) × 10000 plus 10000 minus the battle
			// seconds, clamped to 0..9999. For phase 4, tier 2 and 300 seconds: 204 × 10000 + 9700
			// = 2049700. Tier, then phase, dominate, and faster runs break ties. Without a
			// SurvivalModeStageController the score stays 0 and the plain phase is sent.
			if(stages.Find(ll => ll is SurvivalModeStageController) != null)
			{
				SurvivalModeStageController modeController = stages.Find(ll => ll is SurvivalModeStageController) as SurvivalModeStageController;
                score = CustomMethods.calculateSurvivalScore(starRatingLogic.survivalScore, modeController.TierDifficulty, tempScoreParam);
				SingleInstance<BattleUILogic>.Instance.postBattlePanel.survivalCalculatedScore = score;
				tempScoreParam += 100 * modeController.TierDifficulty;
                tempScoreParam = tempScoreParam * 10000;
                tempScoreParam = tempScoreParam + Mathf.Clamp(10000 - curBattleTime, 0, 9999);
            }

            // Both values go into the PlayFab update list and also update the local highest
            // values.
            StatisticUpdate scoreUpdate = new StatisticUpdate();
            scoreUpdate.StatisticName = "Highest_Survival_Score";
            scoreUpdate.Value = score;
            StatisticsList.Add(scoreUpdate);

            StatisticUpdate phaseUpdate = new StatisticUpdate();
            phaseUpdate.StatisticName = "Highest_Survival_Phase";
            phaseUpdate.Value = tempScoreParam;
            StatisticsList.Add(phaseUpdate);

            Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.S_Highest_Survival_Phase, tempScoreParam);
            Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.S_Highest_Survival_Score, score);
        }
        
        Singleton<PlayFabManager>.Instance.updateStatistics(StatisticsList);
        Singleton<PlayFabManager>.Instance.updatePlayerTeam();

        //Quest survivor
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count >= 2)
        {
            // With two or more heroes, the clutch quest advances when exactly one hero has HP
            // other than 0 and exactly one hero has HP 1. Three heroes at 0, 0 and 1 qualify.
            int numOfZeroHP = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindAll(hero => hero.MyGameObject.GetComponent<IHealth>().CurrentHP == 0).Count;
            int numOfOneHP = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindAll(hero => hero.MyGameObject.GetComponent<IHealth>().CurrentHP == 1).Count;

            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count - numOfZeroHP == 1 && numOfOneHP == 1)
            {
                    Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.Clutch);
            }
        }
    }

    //This has been added in response to survival not being able to revive and then suddenly losing
    public void LoseBattleAndNoRevive()
    {
        // Ends the battle as a loss with revives removed. It returns at once if the battle is
        // already over, and does nothing unless no result is set yet.
        if (currentState == State.battleOver)
        {
            return;
        }

        if (CurrentBattleResult == Result.none)
        {
            currentBattleResult = Result.lose;
            currentState = State.battleOver;

           	// Challenges are stopped and failed; level mods are only stopped.
           	foreach (LevelChallenge lc in challenges)
            {
                lc.StopTracking();
                lc.Fail();
            }

			foreach(LevelChallenge loc in levelMods)
			{
				loc.StopTracking();
			}

            PauseZombieBehavior = true;
            // Time is frozen and input blocked before the result UI appears.
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);

            SingleInstance<InputController>.Instance.canInput = false;

            // Free revives are not zeroed here; forceNoRevive is set alongside zeroing the video
            // and gem counts.
            forceNoRevive = true;
            videoReviveTime = 0;
            gemReviveTime = 0;

            // This makes it so you need to "collect" your rewards

            SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
            // The decorated reward amount replaces the player's collected coins, and the gem lines
            // below do the same, so the stored totals match what the result panel shows.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins.amount;
            SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));
            Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems.amount;

            // Shows the final result UI, then notifies OnBattleOver and the static callbacks with
            // false for a loss.
            SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, currentBattleResult, null));
            PauseZombieBehavior = true;

            if (OnBattleOver != null)
            {
                OnBattleOver(currentStageId, false);
            }

            for(int i = 0; i < OnBattleOverCallbackList.Count; ++i)
            {
                OnBattleOverCallbackList[i](currentStageId, false);
            }
        }
    }

    /// <summary>
    /// Advances the PatientZero quest on every call. The switch to battleOver and the 0.1-second
    /// completion coroutine happen only the first time. Failing challenges, the OnBattleOver
    /// notices, analytics, the lose counter and the quest updates run on each call.
    /// </summary>
    public void LoseBattle()
    {
        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.PatientZero);
        if (currentState != State.battleOver)
        {
            currentState = State.battleOver;

            currentBattleResult = Result.lose;
            // The final time is stored so CurrentBattleTime returns it once the state is
            // battleOver.
            curBattleTime = (int)(Time.time - startBattleTime);
            // In battleOver with a loss, the coroutine only logs the level end; the result UI for
            // a loss comes from the player-killed path.
            StartCoroutine(CompleteStageCoroutine(0.1f));
        }

      	foreach (LevelChallenge lc in challenges)
        {
            lc.StopTracking();
            lc.Fail();
        }

		foreach(LevelChallenge loc in levelMods)
		{
			loc.StopTracking();
		}

        PauseZombieBehavior = true;

        if (OnBattleOver != null)
        {
            OnBattleOver(currentStageId, false);
        }

        for (int i = 0; i < OnBattleOverCallbackList.Count; ++i)
        {
            OnBattleOverCallbackList[i](currentStageId, false);
        }
        {
            curBattleTime = (int)(Time.time - startBattleTime);

            // Records stage-end and level-over analytics, counts the loss in the player's meta
            // info, and then updates quests and statistics.
            AnalyticsManager.stageEndEvent(this);
            AnalyticsManager.levelOverEvent(this);

            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount++;

            updateQuestsAndStats();
        }
    }

    /// <summary>
    /// Runs once, since later calls find battleOver. Challenges are only stopped here, not failed,
    /// so their success state can be read below. The star score is settled before any reward is
    /// computed.
    /// </summary>
    public void WinBattle()
    {
        if (currentState != State.battleOver)
        {
            currentState = State.battleOver;

            currentBattleResult = Result.win;
            curBattleTime = (int)(Time.time - startBattleTime);

            for (int i = 0; i < challenges.Count; ++i)
            {
                LevelChallenge lc = challenges[i];
                lc.StopTracking(); //For these, since I need to confirm the result
            }

			foreach(LevelChallenge loc in levelMods)
			{
				loc.StopTracking();
			}

            starRatingLogic.SettleScore();
            StarRatingDynamicParameters dynamicParam = starRatingLogic.parameters;

            // Level completion, XP, star rewards and quest updates happen only online. Offline
            // wins still run the completion coroutine and notify listeners.
            if (!Singleton<GlobalGameController>.Instance.offlineMode)
            {
                int currentLevel = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 1 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

                //first time player beat this level, add reward
                if (!IsCurrentLevelCompletedBefore())
                {
                    PickedLevelCompleteReward = true;
                }

                // The level's XP for each own hero of the deck, which the XP panel shows and the report's success adds.
                Singleton<PlayFabManager>.Instance.levelXPs = new Dictionary<string, int>();
                // Borrowed heroes get no XP. Each own hero is keyed by its ID string and gets the
                // elite or normal XP value from the star parameters.
                foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                {
                    if (!hero.IsBorrowed)
                    {
                        Singleton<PlayFabManager>.Instance.levelXPs[hero.ID.ToString()] = CurrentDifficulty == LevelDifficulty.elite ? dynamicParam.eliteXp : dynamicParam.normalXp;
                    }
                }

                SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
                SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));

                Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins.amount;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems.amount;

                if (currentLevelMode == LevelMode.normal)
                {
                    // Stars are the number of thresholds the total score reaches; thresholds 100,
                    // 200 and 300 with a score of 250 give 2.
                    int star = 0;

                    foreach(float threshold in dynamicParam.thresholds)
                    {
                        if(starRatingLogic.totalScore >= threshold)
                        {
                            ++star;
                        }
                    }

                    starRatingLogic.curNormalStar = star;

                    // The level point data's n is saved in savedNormalStar and raised if the new
                    // star count is higher. Rewards go only to thresholds at or beyond the saved
                    // count that the score now reaches: with 1 saved and the first two thresholds
                    // reached, only the reward at index 1 is given.
                    if (CurrentDifficulty == LevelDifficulty.normal)
                    {
                        starRatingLogic.savedNormalStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.n;
                        if (Singleton<GlobalGameController>.Instance.currentLevelPointData.n < star)
                        {
                            Singleton<GlobalGameController>.Instance.currentLevelPointData.n = star;
                        }
                        for (int i = 0; i < dynamicParam.thresholds.Count; ++i)
                        {
                            if (starRatingLogic.savedNormalStar > i)
                            {
                                continue;
                            }
                            else
                            {
                                if (starRatingLogic.totalScore >= dynamicParam.thresholds[i])
                                {
                                    RewardListData ratingRewardData = dynamicParam.rewards[i];
                                    UIBattleResultPage.giveRewards(ratingRewardData.rewardList);
                                }
                            }
                        }
                    }
                    else if (CurrentDifficulty == LevelDifficulty.elite)
                    {
                        // An elite win sets the current elite star to 1 and writes 1 into the
                        // level point data's e, after keeping its old value, and keeps the old c
                        // as well.
                        starRatingLogic.curEliteStar = 1;

                        starRatingLogic.savedNormalStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.n;
                        starRatingLogic.savedEliteStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.e;
                        Singleton<GlobalGameController>.Instance.currentLevelPointData.e = 1;

                        starRatingLogic.savedChallengeStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.c;
                        // Challenges count as completed only if every one is in success; an empty
                        // list leaves this true.
                        bool isChallengeCompleted = true;
                        foreach (LevelChallenge lc in challenges)
                        {
                            if (lc.state != LevelChallenge.State.success)
                            {
                                isChallengeCompleted = false;
                            }
                        }

                        if (isChallengeCompleted && currentLevelMode == LevelMode.normal)
                        {
                            Singleton<GlobalGameController>.Instance.currentLevelPointData.c = 1;
                            starRatingLogic.curChallengeStar = 1;
                        }
                        //void getReward(Reward reward) will process and reward player after finish level
                        {
                            // The rewards list is indexed as normal-star entries, then
                            // maxEliteStar elite entries, then maxChallengeStar challenge entries.
                            // The loops below offset into it with those counts.
                            List<Reward> eliteExtraRewards = new List<Reward>();//choose an elite reward from preselected list
                            {
                                List<Reward> rewards = new List<Reward>();
                                // If the saved elite star is already at its maximum, a random
                                // entry from index 3 upward is picked, since the int overload of
                                // Range excludes its max. Only its must-drop rewards are given and
                                // shown, so 6 entries give index 3, 4 or 5.
                                if (starRatingLogic.savedEliteStar == dynamicParam.maxEliteStar)
                                {
                                    if (dynamicParam.rewards.Count >= 4)
                                    {
                                        int randomIndex = UnityEngine.Random.Range(3, dynamicParam.rewards.Count);
                                        RewardListData reward = dynamicParam.rewards[randomIndex];
                                        eliteExtraRewards = reward.rewardList;
                                    }

                                    if (eliteExtraRewards != null)
                                    {
                                        for (int i = 0; i < eliteExtraRewards.Count; ++i)
                                        {
                                            if (!eliteExtraRewards[i].IsRewardMustDrop())
                                            {
                                                continue;
                                            }
                                            rewards.Add(eliteExtraRewards[i]);
                                        }
                                    }
								

                                    UIBattleResultPage.giveRewards(rewards);
                                    SingleInstance<BattleUILogic>.Instance.postBattlePanel.SetEliteRandomReward(rewards);
                                }
                                else
                                {
                                    // Otherwise every elite entry not yet earned is given; with 3
                                    // normal stars, 1 elite star and 0 saved, that is index 3.
                                    for (int i = dynamicParam.maxNormalStar + starRatingLogic.savedEliteStar/*else: not need for prev.star*/; i < dynamicParam.maxNormalStar + dynamicParam.maxEliteStar; ++i)
                                    {
                                        RewardListData ratingRewardData = dynamicParam.rewards[i];
                                        UIBattleResultPage.giveRewards(ratingRewardData.rewardList);
                                    }
                                }

                                // Challenge entries beyond the saved count are given once all
                                // challenges succeed; with 3, 1 and 1 and nothing saved, that is
                                // index 4.
                                if (isChallengeCompleted && starRatingLogic.savedChallengeStar < dynamicParam.maxChallengeStar)
                                {
                                    for (int i = dynamicParam.maxNormalStar + dynamicParam.maxEliteStar + starRatingLogic.savedChallengeStar; i < dynamicParam.maxNormalStar + dynamicParam.maxEliteStar + dynamicParam.maxChallengeStar; ++i)
                                    {
                                        UIBattleResultPage.giveRewards(dynamicParam.rewards[i].rewardList);
                                    }
                                }
                            }
                        }
                    }
                    else if (CurrentDifficulty == LevelDifficulty.solo)
                    {
                        // Each hero in the sequence is passed the level id through
                        // FinishSololevel. Super rewards follow if gotNewSoloBadge is true after
                        // the loop.
                        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                        {
                            /* Return true when the soloBadge is FIRST obtained - meaning when its previous status is No or Old
                             * If the hero is already having a new solo badge, no need to hit the server.
                             */
                            gotNewSoloBadge = hero.FinishSololevel(currentLevel);
                        }

                        if (gotNewSoloBadge)
                        {
                            UIBattleResultPage.giveRewards(dynamicParam.superRewards);
                        }
                    }
                }
                else if (currentLevelMode == LevelMode.survival)
                {
                    // Survival wins grant the super rewards every time.
                    UIBattleResultPage.giveRewards(dynamicParam.superRewards);
                }
                else if (currentLevelMode == LevelMode.weekly)
                {
                    // Copies the super rewards, stamps the last weekly reward day from the server
                    // time in whole days, and counts one more weekly drop before granting and
                    // showing the rewards.
                    List<Reward> rewards = new List<Reward>();
                    for (int i = 0; i < dynamicParam.superRewards.Count; ++i)
                    {
                        rewards.Add(dynamicParam.superRewards[i]);
                    }
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastWeeklyRewardTime = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
                    ++Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyRewardDropTimes;

                    UIBattleResultPage.giveRewards(rewards);
                    SingleInstance<BattleUILogic>.Instance.postBattlePanel.SetWeeklyReward(rewards);
                }
                updateQuestsAndStats();
            }

            // The completion coroutine first yields a frame, so the OnBattleOver listeners below
            // run before it stops slow motion or shows any UI.
            StartCoroutine(CompleteStageCoroutine(1f));
            if (OnBattleOver != null)
            {
                OnBattleOver(currentStageId, true);
            }

            for (int i = 0; i < OnBattleOverCallbackList.Count; ++i)
            {
                OnBattleOverCallbackList[i](currentStageId, true);
            }
        }
    }

    /// <summary>
    /// when player manually quit the battle
    /// </summary>
    private void CleanObjectsInLevel()
    {
        // Stop spawn of zombie in current stage

        if (CurrentStage != null)
        {
            // Spawners under the current stage are stopped first, so nothing new appears while
            // live zombies, phase groups and props are deactivated.
            foreach (IZombieSpawner spawner in CurrentStage.GetComponentsInChildren<IZombieSpawner>())
            {
                spawner.SetActive(false);
            }
        }
        // Remove zombie that hasn't been freed

        foreach (ZombieLogic zombie in FindObjectsOfType<ZombieLogic>())
        {
            zombie.gameObject.SetActive(false);
        }

        // Remove zombie phase groups that hasn't been freed

        foreach (ZombiePhaseGroup phaseGroup in FindObjectsOfType<ZombiePhaseGroup>())
        {
            phaseGroup.gameObject.SetActive(false);
        }

        // Not related to stages, because props are under Environment game objects

        // Remove props that hasn't been freed

        foreach (ZombiePropLogic zombieProp in FindObjectsOfType<ZombiePropLogic>())
        {
            zombieProp.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Acts only during inStage. It moves to clearStage and unpauses. In normal and weekly modes it
    /// also marks a win and starts CompleteStageCoroutine, which shows the stage-finish UI and then
    /// calls GoToNextStage. In other modes only the state changes here.
    /// </summary>
    public void PassStage(int delay = 1)
    {
        if (currentState == State.inStage)
        {
            currentState = State.clearStage;
            UnpauseBattle();
            if (currentLevelMode == LevelMode.normal || CurrentLevelMode == LevelMode.weekly)
            {
                currentBattleResult = Result.win;
                StartCoroutine(CompleteStageCoroutine(delay));
            }
        }
    }

    //for Mini-dev
    public void PassStageDirectly()
    {
        // Same guards as PassStage, but it skips the delay, the stage-finished events and the UI,
        // removing the main ball and moving to the next stage at once.
        if (currentState == State.inStage)
        {
            currentState = State.clearStage;
            UnpauseBattle();
            if (currentLevelMode == LevelMode.normal || CurrentLevelMode == LevelMode.weekly)
            {
                if (MainBall != null)
                {
                    MainBall.OnDisappear();
                }

                currentBattleResult = Result.win;
                GoToNextStage();
            }
        }
    }

    private IEnumerator CompleteStageCoroutine(float delay)
    {
        // Waits one frame, stops slow motion and removes the main ball. It then waits out the
        // delay in unscaled time, so a frozen or slowed time scale cannot stall it.
        yield return null;
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        if (MainBall != null)
        {
            MainBall.OnDisappear();
        }

        float timer = delay;
        yield return new WaitUntil(() => 
        {
            if (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                return false;
            }
            return true;
        });

        // The stage-finished analytics, event and callbacks fire for any win, including the final
        // one from WinBattle.
        if (currentBattleResult == Result.win)
        {
            AnalyticsManager.stageEndEvent(this);

            if (OnStageFinished != null)
            {
                OnStageFinished(currentStageId);
            }

            for (int i = 0; i < OnStageFinishedCallbackList.Count; ++i)
            {
                OnStageFinishedCallbackList[i](currentStageId);
            }
            
        }

        // Implement dialog
        BattleUILogic battleUI = SingleInstance<BattleUILogic>.Instance;
        // In clearStage it enters a cinematic and lets the UI call GoToNextStage when done. In
        // battleOver it logs the level end and shows the final UI only for a win on a stage with
        // autoFinishStage.
        if (currentState == State.clearStage)
        {

            EnterCinematic();
            battleUI.StartCoroutine(battleUI.ShowFinishStageUI(false, currentBattleResult, GoToNextStage));
        }
        else if (currentState == State.battleOver)
        {
            AnalyticsManager.levelOverEvent(this);
            if (currentBattleResult == Result.win)
            {
                if (CurrentStage.autoFinishStage)
                {
                    battleUI.StartCoroutine(battleUI.ShowFinishStageUI(true, currentBattleResult, null));
                }
            }
        }
    }

    /// <summary>
    /// Pauses only during inStage with time running, and not in a cinematic, chat, mentor or
    /// interlude UI, forced UI hiding, or a spell cast. Every other case leaves the game running.
    /// </summary>
    public void PauseOnApplicationDefocus()
    {
        if (CurrentBattleState == State.inStage && Time.timeScale > 0
							&&  !gamePaused
							&&  !InCinematic
							&&  !Singleton<DialogEventManager>.Instance.inChat
							&&  !Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing
							&&  !Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.activeSelf
                            &&  !forceHideGenericUI
                            && !IsHeroCastingSpell)
        {
            PauseBattle();
        }
    }

    /// <summary>
    /// Called when player quits the whole battle
    /// </summary>
    /// <returns>The battle coroutine.</returns>
    public IEnumerator QuitBattleCoroutine()
    {
        // The result is written into the save data even when the application is quitting; the rest
        // runs only otherwise. Object cleanup and each pool clear get their own frames, then
        // OnBattleQuit fires and the time scale returns to 1.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastBattleResult = currentBattleResult;

        if (!isApplicationQuit)
        {
			CleanObjectsInLevel();
			yield return null;
			ZombiePool.Instance.Clear();
	        yield return null;
	        yield return null;
			PinballPool.Instance.CollectAll();
	        yield return null;

			SingleInstance<BattleController>.Instance.gameObjectPool.ClearPool();
	        yield return null;
	        Singleton<BattleEffectPool>.Instance.Clear();
	        yield return null;

	        if (OnBattleQuit != null)
	        {
	            OnBattleQuit();
	        }

			Time.timeScale = 1;

	        yield return null;
	        yield return null;
		}
    }

    /// <summary>
    /// Called when player finish playing a stage, moving to the next stage
    /// </summary>
    public void GoToNextStage()
    {
        // Runs GoToNextStageCoroutine, which raises currentStageId before anything else.
        StartCoroutine(GoToNextStageCoroutine());
    }

    private IEnumerator GoToNextStageCoroutine()
    {
        // Stop the game;
        currentState = State.betweenStage;
        // Move to the next stage
        currentStageId++;

        // Difficulty is reset from the level data for each stage. currentStageId has already been
        // raised, so CurrentStage from here on is the new stage.
        CurrentDifficulty = dynamicLevelGenerationData.fixedDifficulty;

        //change camera view
        if (!InCinematic)
            EnterCinematic(MovieMaskStyle.large);

        // Zombie caching for the new stage starts on the pool but is not waited for.
        ZombiePool.Instance.StartCoroutine(ZombiePool.Instance.CreateZombieCachesOfStage(CurrentStage));

        // A 0.3-second wait through CustomMethods.WaitForTimer before the camera and ship move on.
        float timer = 0.3f;
        yield return new WaitUntil(() => CustomMethods.WaitForTimer(ref timer));

        cameraLogic.OnGoingForwardWhenShipGoesForward();

        // This event is subscribed by ship's logic and make the ship to go to next stage
        if (OnGoToNextStage != null)
        {
            OnGoToNextStage(currentStageId);
        }
        // Forces a garbage collection after the ship has been told to move.
        GC.Collect();
    }

    /// <summary>
    /// Jumps to any index without changing state, entering a cinematic or caching zombies. The
    /// index must be below TotalStageNum for CurrentStage to work.
    /// </summary>
    public void GoToCertainStage(int levelID)
    {
        currentStageId = levelID;

        cameraLogic.OnGoingForwardWhenShipGoesForward();

        if (OnGoToNextStage != null)
        {
            OnGoToNextStage(currentStageId);
        }
    }

    public void LockCannon()
    {
        cannon.OnDeactivateAndGoBackWard();
    }

    public void UnlockCannon()
    {
        cannon.OnActivateAndGoForward();
    }

    /// <summary>
    /// Null balls are ignored. With activeCannon true the cannon activates and moves forward; with
    /// false the cannon takes the given ball. Strategy mode is entered only in inStage and only
    /// when enterStrategy is true.
    /// </summary>
    public void RetrieveBall(PinballGameLogic pinball, bool activeCannon = true, bool enterStrategy = true)
    {
        if (pinball == null)
        {
            return;
        }

        if (activeCannon)
        {
            cannon.OnActivateAndGoForward();
        }
        else
        {
            cannon.RetrieveBall(pinball);
        }

        if (enterStrategy && SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            // Start slow-motion effect to start strategy mode
            SingleInstance<BattleController>.Instance.EnterSlowMotionAndStrategyMode();
        }
    }

    /// <summary>
    /// Slow Motion is applied in the UI
    /// </summary>
    public void EnterSlowMotionAndStrategyMode()
    {
        // forbidStrategy blocks entry completely. A call while already in strategy mode does
        // nothing, so the events fire once per entry.
        if (forbidStrategy)
        {
            return;
        }

        if (!InStrategyMode)
        {
            InStrategyMode = true;
            if (slowmotionInStrategyMode)
            {
                SingleInstance<PinballUtility>.Instance.SlowMotionInstant(strategyModeSlowMotionDegree, 1e13f);
            }

            Shader.SetGlobalInt(shader_var_showelement, 1);

            if (OnEnterStrategyMode != null)
            {
                OnEnterStrategyMode(currentStageId);
            }

            for (int i = 0; i < OnEnterStrategyModeCallbackList.Count; ++i)
            {
                OnEnterStrategyModeCallbackList[i](currentStageId);
            }
        }
    }

    /// <summary>
    /// Slow Motion is disablede in UI
    /// </summary>
    public void ExitSlowMotionAndStrategyMode()
    {
        // With forbidStrategy set it only stops slow motion, leaving InStrategyMode and the shader
        // flag as they are. Otherwise it acts only while strategy mode is on.
        if (forbidStrategy)
        {
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        }
        else if (InStrategyMode)
        {
            InStrategyMode = false;
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();

            Shader.SetGlobalInt(shader_var_showelement, 0);

            if (OnExitStrategyMode != null)
            {
                OnExitStrategyMode(currentStageId);
            }

            for (int i = 0; i < OnExitStrategyModeCallbackList.Count; ++i)
            {
                OnExitStrategyModeCallbackList[i](currentStageId);
            }
        }
    }

    void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinball)
    {
        if (MainBall == pinball)
        {
            ++ballLossRetrieve;
        }
    }

    /// <summary>
    /// Out-of-bounds balls are retrieved only in inStage, which also enters strategy mode. Only the
    /// main ball adds to ballLossRetrieve.
    /// </summary>
    void PinballGameLogic_OnBallOutOfBounds(PinballGameLogic ball)
    {
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            RetrieveBall(ball);

            if (MainBall == ball)
            {
                ++ballLossRetrieve;
            }
        }
    }
    /// <summary>
    /// All the ball dead, move the camera away
    /// </summary>
    /// <param name="obj"></param>
    void PinballGameLogic_OnBallDisappear(PinballGameLogic obj)
    {
        // Disappearing clone balls are ignored.
        if (!obj.IsClone)
        {
            if (OnAllBallDisappear != null)
            {
                OnAllBallDisappear(currentStageId);
            }
        }
    }

    /// <summary>
    /// When the ship hits a castle wall, InitStage runs, clearing the result and entering the
    /// current stage.
    /// </summary>
    void HandleOnCastleWallHitByShip(WallLogic wall)
    {
        InitStage();
    }

    /// <summary>
    /// Time of the last Escape press that was acted on, compared with
    /// responseToEscapeButtonInterval in Update.
    /// </summary>
    private float lastPressEscapeTime;
    private const float responseToEscapeButtonInterval = 0.5f;

    /// <summary>
    /// Normal and weekly modes need all zombie waves shown, the inStage state and autoWinBattle;
    /// the final stage wins the battle and earlier ones pass. In survival, the stage from the event
    /// is cast to SurvivalModeStageController and wins at its last phase.
    /// </summary>
    private void CheckLevelObjective(LevelLogic currentStage)
    {
        if (currentLevelMode == LevelMode.normal || currentLevelMode == LevelMode.weekly)
        {
            if (!CurrentStage.AllZombieWavesAppeared || currentState != State.inStage || !CurrentStage.autoWinBattle)
            {
                return;
            }

            if (CurrentStageId == FinalStageId)
            {
                WinBattle();
            }
            else
            {
                PassStage();
            }
        }
        else if (currentLevelMode == LevelMode.survival)
        {
            if (currentStage.CurrentPhase == ((SurvivalModeStageController)currentStage).LastPhase)
            {
                WinBattle();
            }
            else
            {
                currentState = State.betweenStage; // Set only after the phase check, since the survival tier complete handler also sets this state.
            }
        }
    }

    #region Support Methods
    /// <summary>
    /// Sets the timer and the full length together, so SwitchHeroCooldownProcess starts at 1.
    /// </summary>
    public void EnterSwitchHeroCooldown(float cooldown)
    {
        switchHeroCooldownTimer = switchHeroCooldown = cooldown;
    }

    /// <summary>
    /// Scales the cooldown by retrieveBallIntervalMultiplier for both timer and length; 4 with 1.5
    /// gives 6.
    /// </summary>
    public void EnterRetrieveBallCooldown(float cooldown)
    {
        retrieveBallCooldownTimer = retrieveBallCooldown = cooldown * retrieveBallIntervalMultiplier;
    }

    /// <summary>
    /// Changes only the timer, so the progress ratio can go past 1 or reach 0 early. Update clamps
    /// it at 0 once it drops to 0 or below.
    /// </summary>
    public void AddRetrieveBallCooldown(float change)
    {
        retrieveBallCooldownTimer += change;
    }

    public void ResetRetrieveBallCooldown()
    {
        retrieveBallCooldownTimer = 0;
    }

    /// <summary>
    /// False without level point data; true only when its status is hasFinished.
    /// </summary>
    public bool IsCurrentLevelCompletedBefore()
    {
        LevelPointProgressData tempLevelPointData = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        if (tempLevelPointData == null)
        {
            return false;
        }

        if (tempLevelPointData.st == LevelStatus.hasFinished)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the revive, returns to inStage with no result, stops slow motion and shows the revive
    /// blast. Input is restored, the current hero gets EnterInvulnerable(5f) through ExecuteEvents
    /// and is marked on the ship, and its ball goes back with the cannon activated and no strategy
    /// mode.
    /// </summary>
    public IEnumerator ReviveHeroInSitu()
    {
    	numberOfDeathsAndRevives++;
    	
        currentState = State.inStage;
        currentBattleResult = Result.none;
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

		// Used to create a HUGE BLIND revival visual
		SingleInstance<BattleController>.Instance.Ship.SpawnReviveBlast();

        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.inStage;
        var h = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        ExecuteEvents.Execute<IInvulnerable>(h.MyGameObject, null, (x, y) => x.EnterInvulnerable(5f));
        h.MyGameObject.GetComponent<HeroLogic>().onShip = true;
        RetrieveBall(h.MyGameObject.GetComponent<HeroLogic>().MyBall, true, false);
        yield return null;
    }

    /// <summary>
    /// Shuffles a copy so the source list keeps its order, then takes the first min(amount, count)
    /// entries. Amount 2 with 5 mods tracks 2 random ones; amount 7 with 5 tracks all 5. Entries
    /// with no challenge instance are skipped and not replaced.
    /// </summary>
    private void InitLevelMod(int amount, List<LevelChallenge> activatedList, List<LevelChallengeData> levelModList)
    {
        if (amount > 0 && levelModList.Count > 0)
        {
            List<LevelChallengeData> filteredToChooseLevelChallenge = new List<LevelChallengeData>(levelModList); //Shallow copy

            CustomMethods.ShuffleList(filteredToChooseLevelChallenge);
            for(int i = 0, endValue = Mathf.Min(amount, filteredToChooseLevelChallenge.Count); i < endValue; ++i)
            {
                LevelChallengeData data = filteredToChooseLevelChallenge[i];
                LevelChallenge challengeLogic = LevelChallenge.GetChallengeInstance(data);
                if (challengeLogic != null)
                {
                    challengeLogic.StartTracking();
                    activatedList.Add(challengeLogic);
                    Debug.LogFormat("Initialized level mod {0}", challengeLogic.ChallengeName);
                }
            }
        }
    }

    /// <summary>
    /// Both ball-loss clip sets are played through the same audio source.
    /// </summary>
    public void playBallLossSound()
    {
        AudioManager.PlayAudio(m_Audio, ballLoss1, false);
        AudioManager.PlayAudio(m_Audio, ballLoss2, false);
    }

    public void playBallRetrievalSound()
    {
        AudioManager.PlayAudio(m_Audio, ballRetrieve, false);
    }

    public void playHasEnoughEnergySound()
    {
        AudioManager.PlayAudio(m_Audio, playerHasEnoughEnergy, false);
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Counts each hero death, whatever hero dies.
    /// </summary>
    void HandleOnHeroKilled(Hero hero)
    {
        currentHeroDeaths++;
    }

    /// <summary>
    /// Ends in a loss unless the battle is over or a result is set. Survival, weekly and boss
    /// stages lose every revive. Coins and gems are decorated for the panel, but only survival
    /// writes the decorated amounts back to the player. OnBattleOver is not raised on this path.
    /// </summary>
    void HandleOnPlayerKilled(Player sender)
    {
        if (currentState == State.battleOver)
        {
            return;
        }

        if (CurrentBattleResult == Result.none)
        {
            if (currentLevelMode == LevelMode.survival || currentLevelMode == LevelMode.weekly || CurrentStage.HasBoss)
            {
                videoReviveTime = 0;
                gemReviveTime = 0;
                freeReviveTime = 0;
            }

            currentBattleResult = Result.lose;
            currentState = State.battleOver;

            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
            SingleInstance<InputController>.Instance.canInput = false;

            SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
            SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));

            if (CurrentLevelMode == LevelMode.survival)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedCoins.amount;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = SingleInstance<BattleUILogic>.Instance.postBattlePanel.collectedGems.amount;
            }

            SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, currentBattleResult, null));
        }
    }

    void HandleOnTutorialPanelAppeared()
    {
        PauseBattle();
    }

    void HandleOnTutorialOver()
    {
        UnpauseBattle();
    }

    /// <summary> Event handler when Spell is casted</summary>
    void HeroSpellCaster_OnHeroCastSkillFinished(Hero hero, UltimateSkill skill)
    {
        // Counts the use only if a cast begin was seen. The flag is cleared either way, so a
        // finish without a begin counts nothing.
        if (IsHeroCastingSpell)
        {
            hero.skillUses++;
            skillUsesStage++;
            skillUsesTotal++;
            Singleton<QuestPool>.Instance.advanceHeroSkillQuests(hero.ID, 1, skill.SkillMeta.SkillGenre.ToString());
        }
        IsHeroCastingSpell = false;
    }

    void HeroSpellCaster_OnHeroCastSkillBegin(Hero arg1, UltimateSkill arg2)
    {
        // Marks a cast in progress, which blocks defocus and Escape pauses until the finish
        // handler runs.
        IsHeroCastingSpell = true;
    }

    /// <summary>
    /// Event handler monitors all zombie deaths.
    /// </summary>
    /// <param name="sender">Sender.</param>
    void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
		// Zombie deaths add to kills, level score and statistics. Tier 2 counts as elite and tier
		// 3 or more as master, which selects the zombie score value added; otherwise the normal
		// value is used. Each battle effect on the dead zombie advances its kill quest.
		if(sender is DamagableZombieLogic)
		{
            ZombiesKilledAmount += 1;
            levelScore += ((sender as DamagableZombieLogic).GetClassInstance() as Zombie).BaseData.score;

            Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Zombies_Killed, 1);
            if (sender is DamagableZombieLogic && (sender as DamagableZombieLogic).GetClassInstance() is Zombie)
            {
                Zombie temp = (sender as DamagableZombieLogic).GetClassInstance() as Zombie;


                int zombValue = Statistics.normalZombValue;

                if (temp.Tier == 2)
                {
                    Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Elite_Zombies_Killed, 1);
                    EliteKilledAmount += 1;
                    zombValue = Statistics.eliteZombValue;

                }
                if (temp.Tier >= 3)
                {
                    MasterKilledAmount += 1;
                    zombValue = Statistics.masterZombValue;
                }
                Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.Zombie_Score, zombValue);

            }

            foreach (BattleEffect be in sender.GetComponent<IEffectable>().List)
            {
                Singleton<QuestPool>.Instance.advanceBattleEffectQuest(1, be.EffectName, BattleEffectQuest.countType.kill);
            }
        }
        // Props count only outside betweenStage. Every damageable death, zombie or not, goes to
        // the kill quests.
        if (sender is DamagablePropLogic && currentState != State.betweenStage)
        {
            ++propsDestroyed;
        }
		Singleton<QuestPool>.Instance.advanceKillQuests(sender, currentLevelMode);
    }

    /// <summary>
    /// retrieved is true only when the cannon is neither activated nor moving forward, so in the
    /// activated branch it is always false. The cannon then takes the new hero's ball directly;
    /// otherwise the cannon swaps its ball.
    /// </summary>
    private void HeroSequence_OnSwitchedHero(Hero hero)
    {
        var retrieved = !Cannon.IsActivated && !Cannon.IsGoingForward;
        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallChangeCounter);

        if (cannon.IsActivated)
        {
            RetrieveBall(hero.MyGameObject.GetComponent<HeroLogic>().MyBall, retrieved);
        }
        else
        {
            Cannon.SwitchBall();
        }
    }
    #endregion

	/// <summary>
	/// Only balls that are not clones and carry the player tag become MainBall.
	/// </summary>
	void SetMainballTo_OnBallSpawned(PinballGameLogic pinball)
    {

        if (!pinball.IsClone && pinball.gameObject.CompareTag(GlobalSettings.tag_player))
        {
            MainBall = pinball;
        }
    }

}

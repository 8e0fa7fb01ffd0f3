using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The boot and the game-wide state. On start it reads the configuration files, signs in (unless
/// offlineMode), loads the player and the data pools, then loads "MapCore". Every scene load goes
/// through it and raises OnLoadSceneStart before and OnLoadSceneFinished after.
/// </summary>
public class GlobalGameController : Singleton<GlobalGameController>
{
    public enum Device
    {
        iPhone
    }

    public enum GraphicQuality
    {
        low,
        medium,
        high
    }

    public enum ShadowQuality
    {
        fast,
        full
    }

    /// <summary>
    /// Set in the boot scene.
    /// </summary>
    [Serializable]
    public class InitData
    {
        public bool useLocalPlayerSave;
        public bool playPrologueStages = true;
    }

    /// <summary>
    /// Sprites placed in the inspector, looked up by name.
    /// </summary>
    [Serializable]
    public class SpriteList
    {
        public List<Sprite> sprites = new List<Sprite>();
        public Dictionary<string, Sprite> dictionary = new Dictionary<string, Sprite>();

        public void Build()
        {
            dictionary.Clear();
            foreach (Sprite sprite in sprites)
            {
                if (sprite != null)
                {
                    dictionary[sprite.name] = sprite;
                }
            }
        }
    }

    public static event Action<string> OnLoadSceneStart;
    public static event Action<string> OnLoadSceneFinished;

    public static string currentScene = string.Empty;
    public static string firstScene = string.Empty;
    /// <summary>
    /// True once the boot has loaded the player and the pools.
    /// </summary>
    public static bool initialized;
    /// <summary>
    /// Server time is kept as a span since this date.
    /// </summary>
    public static readonly DateTime startDateTime = new DateTime(1970, 1, 1);
    public static bool isLargePhone;
    public static GraphicQuality graphicQuality = GraphicQuality.high;
    public static ShadowQuality MyShadowQuality = ShadowQuality.full;

    // inspector
    public bool offlineMode;
    public InitData m_initData = new InitData();
    public bool enableAds = true;
    public bool testAllTutorials;
    public bool useOverrideHeroSequence;
    public bool IsCurrentVersionUnderCensorship;
    public SpriteList spriteList_Shared = new SpriteList();
    public SpriteList spriteList_Map = new SpriteList();

    public Player CurrentPlayer { get; private set; }
    public GlobalSettings CurrentGlobalSetting { get; private set; }
    public ConfigurationDataRaw m_Configuration = new ConfigurationDataRaw();
    public WeeklyLevelManager CurrentWeeklyLevelManager { get; private set; }

    // battle being played
    public DynamicLevelGenerationData m_DynamicLevelGenerationData;
    public LevelPointProgressData currentLevelPointData;
    public List<int> pendingUnlockList = new List<int>();
    public int currentSurvivalModeTier = 1;

    public int startGameTime;
    public int promotion_playerVisitStoreButNotBuyAmount;
    /// <summary>
    /// Set by a fatal server error. The log already shown stays; once the player closes it the
    /// game stops (ForceQuit) and every later log is ignored.
    /// </summary>
    public bool forcingQuit;
    public bool ForceQuit { get; private set; }

    public bool soloModeIsUnlocked
    {
        get { return CurrentPlayer != null && CurrentPlayer.currentSave.mapData.farthestLevelPointId >= GlobalSettings.UNLOCK_SOLOMODE_LEVEL; }
    }

    protected GlobalGameController() { }

    private void Awake()
    {
        // a new controller starts a new boot, in the scene the engine has open
        initialized = false;
        if (SceneManager.sceneCount > 0)
        {
            firstScene = SceneManager.GetSceneAt(0).name;
        }
        currentScene = firstScene;
        DontDestroyOnLoad(gameObject);
        isLargePhone = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height) >= 2f;
        spriteList_Shared.Build();
        spriteList_Map.Build();
    }

    private void Start()
    {
        StartCoroutine(Boot());
    }

    private void Update()
    {
        if (!forcingQuit || ForceQuit)
        {
            return;
        }
        UILog log = Singleton<UIGlobalCanvas>.Instance.uiLog;
        if (log == null || !log.isShowing)
        {
            ForceQuit = true;
            Time.timeScale = 0f;
            Debug.Log("The game was stopped by an error: restart the game");
        }
    }

    private IEnumerator Boot()
    {
        startGameTime = (int)Time.time;
        Debug.Log(string.Format("Boot: {0} mode", offlineMode ? "offline" : "online"));

        LoadConfiguration();
        CurrentGlobalSetting = new GlobalSettings();
        StartCoroutine(CurrentGlobalSetting.Init());
        CurrentWeeklyLevelManager = WeeklyLevelManager.Load();

        CurrentPlayer = gameObject.AddComponent<Player>();
        Debug.Log(string.IsNullOrEmpty(CurrentPlayer.metaInfo.savedID) ? "No saved player: a new one starts" : "Saved player read back: " + CurrentPlayer.metaInfo.savedID);
        AnalyticsManager.analyticToggleList = new List<string>(CurrentPlayer.metaInfo.analyticToggleList);
        PlayFabManager playFab = Singleton<PlayFabManager>.Instance;
        if (!offlineMode)
        {
            playFab.Login(CurrentPlayer.metaInfo);
            yield return new WaitUntil(() => playFab.isLoggedIn || playFab.loginFailed);
            if (playFab.loginFailed)
            {
                forcingQuit = true;
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_internet + Singleton<TextDatabase>.Instance.uielementData.restartGame, false, true, false);
                yield break;
            }
            CurrentPlayer.metaInfo.savedID = playFab.CustomId;
            // the catalog gives the items
            yield return new WaitUntil(() => Singleton<ItemPool>.Instance.initialized);
        }
        else
        {
            if (string.IsNullOrEmpty(CurrentPlayer.metaInfo.savedID))
            {
                CurrentPlayer.metaInfo.savedID = Guid.NewGuid().ToString("N");
            }
            playFab.StartOffline();
        }

        Singleton<SkillPool>.Instance.Init();
        Singleton<TalentPool>.Instance.Init();
        Singleton<PowerupPool>.Instance.Init();
        Singleton<HeroPool>.Instance.Init();
        Singleton<ZombiePool>.Instance.Init();

        if (!CurrentPlayer.Init(true))
        {
            forcingQuit = true;
            Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_internet + Singleton<TextDatabase>.Instance.uielementData.restartGame, false, true, false);
            yield break;
        }
        if (!offlineMode)
        {
            // the balances the server holds
            playFab.ApplyVirtualCurrency();
        }
        PlayerSaveIO.Save(CurrentPlayer.metaInfo);
        Debug.Log(string.Format("Player {0} loaded: {1} gold, {2} gems, {3} vitality, {4} heroes", CurrentPlayer.metaInfo.savedID,
            CurrentPlayer.bank[ItemType.gold], CurrentPlayer.bank[ItemType.gems], CurrentPlayer.bank[ItemType.vitality], CurrentPlayer.heroInventory.Heros.Count));

        initialized = true;
        yield return StartCoroutine(LoadScene("MapCore"));
    }

    /// <summary>
    /// Reads each configuration file the pools ask for, from its path under the data folder. A
    /// missing file is logged and left out.
    /// </summary>
    private void LoadConfiguration()
    {
        Dictionary<string, string> paths = new Dictionary<string, string>
        {
            { "skill", SkillDatabase.path },
            { "talent", TalentDatabase.path },
            { "powerup", PowerupDatabase.path },
            { "research", ResearchDatabase.path },
            { "zombie", ZombieDatabase.path },
            { "activity", ActivityDatabase.path },
        };
        m_Configuration = new ConfigurationDataRaw();
        foreach (KeyValuePair<string, string> pair in paths)
        {
            string text = JsonIO.ImportJsonFromFile(Application.dataPath + pair.Value.Substring("Assets".Length));
            if (text != null)
            {
                m_Configuration.files.Add(pair.Key, text);
            }
        }
    }

    private IEnumerator LoadScene(string sceneName)
    {
        if (OnLoadSceneStart != null)
        {
            OnLoadSceneStart(sceneName);
        }
        Debug.Log("Loading scene " + sceneName);
        yield return SceneManager.LoadSceneAsync(sceneName);
        currentScene = sceneName;
        if (OnLoadSceneFinished != null)
        {
            OnLoadSceneFinished(sceneName);
        }
        Debug.Log("Scene loaded: " + sceneName);
    }

    /// <summary>
    /// Keeps the level being entered and what its victory unlocks, sets the level's time of day,
    /// loads the battle scene and starts the battle there.
    /// </summary>
    public void EnterBattle(DynamicLevelGenerationData levelData, LevelPointProgressData progress, List<int> pendingUnlock)
    {
        m_DynamicLevelGenerationData = levelData;
        currentLevelPointData = progress;
        pendingUnlockList = pendingUnlock;
        Singleton<GlobalDayTimeController>.Instance.currentDayMoment = levelData.dayMoment;
        StartCoroutine(EnterBattleCoroutine(levelData));
    }

    private IEnumerator EnterBattleCoroutine(DynamicLevelGenerationData levelData)
    {
        yield return StartCoroutine(LoadScene("BattleScene"));
        if (SingleInstance<BattleController>.Instance != null)
        {
            yield return StartCoroutine(SingleInstance<BattleController>.Instance.Initalize(levelData));
        }
        else
        {
            Debug.LogError("The battle scene holds no BattleController");
        }
    }

    /// <summary>
    /// Leaves the battle for the map.
    /// </summary>
    public void BackToMap()
    {
        StartCoroutine(LoadScene("MapCore"));
    }

    /// <summary>
    /// A sprite of the shared list, then of the map list, then from Resources "Sprites/".
    /// </summary>
    public Sprite GetIcon(string iconName)
    {
        if (string.IsNullOrEmpty(iconName))
        {
            return null;
        }
        Sprite sprite;
        if (spriteList_Shared.dictionary.TryGetValue(iconName, out sprite) || spriteList_Map.dictionary.TryGetValue(iconName, out sprite))
        {
            return sprite;
        }
        return Resources.Load<Sprite>("Sprites/" + iconName);
    }
}

/*
 * Exercises game services, editor-style tools and battle tutorials by building just the
 * GameObjects each feature reads, advancing frames with EngineHost.Step and asserting on the
 * player's bank and save, the local PlayFab server's balances and user data, UI state and
 * Time.timeScale. Every test starts after EngineHost.Reset, with GlobalGameController.initialized
 * cleared and the working directory at the build output. Dispose resets the host again and puts
 * back the server dictionaries copied when the test instance was built. Private static events and
 * private members are reached through reflection, so the tests can raise battle, flipper and ball
 * events directly and set a player or stage list without running the full boot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test and
/// the two copied dictionaries belong to that one test.
/// </summary>
public class ServicesAndToolsTests : IDisposable
{
    // The server's balances and user data, put back after each test.
    readonly Dictionary<string, int> currency = new Dictionary<string, int>(PlayFabLocalServer.VirtualCurrency);
    /// <summary>
    /// Both copies are taken as the instance is built, before the test body runs, so anything a
    /// test adds, changes or resets on the server is dropped when Dispose hands these copies back.
    /// </summary>
    readonly Dictionary<string, UserDataRecord> userData = new Dictionary<string, UserDataRecord>(PlayFabLocalServer.UserData);

    public ServicesAndToolsTests()
    {
        // Dispose makes the same call, so every test both starts and ends right after a host
        // reset.
        EngineHost.Reset();
        // no boot has run in this test yet
        GlobalGameController.initialized = false;
        // The working directory is process-wide, and the economy test moves it into a temp folder,
        // so it is set back here before each test; relative paths then resolve against the build
        // output.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
    }

    public void Dispose()
    {
        // Dispose runs even when an assertion fails, so the server state is put back on failure
        // too.
        EngineHost.Reset();
        PlayFabLocalServer.VirtualCurrency = currency;
        PlayFabLocalServer.UserData = userData;
    }

    /// <summary>
    /// Creates a named object under parent; children follow the parent's active state, which lets a
    /// test assign fields while the parent is inactive and wake them all at once.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void ObbGateAsksPermissionFetchesTheExpansionThenLoadsTheMenu()
    {
        string data = Application.dataPath, saves = Application.persistentDataPath;
        // A new empty folder for persistent data means no expansion file from an earlier run is
        // found, so the gate has to go through the whole permission and fetch path.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "obb-" + Guid.NewGuid().ToString("N"));
        try
        {
            GameObject screen = new GameObject("obb screen");
            // Components added to an inactive object get no Awake or OnEnable until it is
            // activated, so the gate's fields are all set before it first runs.
            screen.SetActive(false);
            DownloadObbExample gate = screen.AddComponent<DownloadObbExample>();
            gate.downloadWindow = Child(screen, "window");
            gate.downloadWindow.SetActive(false);
            gate.title = Child(gate.downloadWindow, "title").AddComponent<Text>();
            gate.description = Child(gate.downloadWindow, "description").AddComponent<Text>();
            gate.accept = Child(gate.downloadWindow, "accept").AddComponent<Text>();
            GameObject button = Child(gate.downloadWindow, "button");
            // Activating the screen wakes the gate, which shows the download window with its
            // accept label.
            screen.SetActive(true);
            Assert.True(gate.downloadWindow.activeSelf);
            Assert.Equal("ACCEPT & CONTINUE", gate.accept.text);

            // The first click plus a frame leaves the button visible; only the second click hides
            // it and produces an expansion path, which matches the ask-then-fetch order in the
            // test name.
            gate.OnClick(button);
            EngineHost.Step();
            Assert.True(button.activeSelf);
            gate.OnClick(button);
            Assert.False(button.activeSelf);
            string obb = GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath());
            Assert.NotNull(obb);
            EngineHost.Step();
            Assert.True(gate.downloadWindow.activeSelf);

            // Pointing dataPath at the fetched file is what the gate waits for; two frames later
            // the menu scene is active and the screen has been destroyed, which Unity's == null
            // reports as true.
            Application.dataPath = obb;
            EngineHost.Step(2);
            Assert.Equal("SettingMenu", SceneManager.GetActiveScene().name);
            Assert.True(screen == null);
        }
        finally
        {
            // Both engine paths are restored in finally, so a failed assertion cannot leave later
            // tests reading from the temp folder or the expansion file.
            Application.dataPath = data;
            Application.persistentDataPath = saves;
        }
    }

    [Fact]
    public void PowerupAndResearchMakersSaveBackWhatTheyLoaded()
    {
        // The files are read before the makers touch them, because saving writes straight back to
        // the same paths.
        string powerups = File.ReadAllText(PowerupDatabase.path), research = File.ReadAllText(ResearchDatabase.path);
        GameObject tools = new GameObject("makers");
        PowerupMaker powerupMaker = tools.AddComponent<PowerupMaker>();
        ResearchMaker researchMaker = tools.AddComponent<ResearchMaker>();

        // Load-then-save on unchanged data must produce text equal to what was read; any change in
        // field order, formatting or lost entries makes the equality checks fail.
        powerupMaker.LoadPowerupDatabase();
        powerupMaker.SavePowerupDatabase();
        researchMaker.LoadResearchDatabase();
        researchMaker.SaveResearchDatabase();

        // Non-empty lists make sure the round trip really carried data and did not just write back
        // an empty file over an empty file.
        Assert.NotEmpty(powerupMaker.powerups);
        Assert.NotEmpty(researchMaker.researchs);
        Assert.Equal(powerups, File.ReadAllText(PowerupDatabase.path));
        Assert.Equal(research, File.ReadAllText(ResearchDatabase.path));
    }

    static Player Boot()
    {
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // Steps at most 600 frames until the boot is done and the MapCore scene is current; the
        // player is returned either way, so a boot that never finishes shows up as a failed
        // assertion in the caller.
        for (int i = 0; i < 600 && !(GlobalGameController.initialized && GlobalGameController.currentScene == "MapCore"); i++)
        {
            EngineHost.Step();
        }
        return game.CurrentPlayer;
    }

    [Fact]
    public void WatchedVideoGivesOneVitalityAndClosesTheEnergyPanel()
    {
        // The server is reset and given a vitality balance of 3 before booting, so the boot loads
        // 3 into the player's bank.
        PlayFabLocalServer.Reset();
        PlayFabLocalServer.VirtualCurrency["VT"] = 3;
        Player player = Boot();
        Assert.Equal(3, player.bank[ItemType.vitality]);
        new GameObject("panels").AddComponent<UI_PanelController>();
        GameObject mentor = new GameObject("mentor");
        // The mentor is inactive while its fader is attached, so it wakes with the image already
        // in place.
        mentor.SetActive(false);
        Singleton<UIGlobalCanvas>.Instance.uiMentor = mentor.AddComponent<UIMentor>();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.fader = Child(mentor, "fader").AddComponent<Image>();
        mentor.SetActive(true);
        UI_EnergyPanel panel = new GameObject("energy").AddComponent<UI_EnergyPanel>();
        panel.foreground = Child(panel.gameObject, "foreground");

        // One watched video over three frames adds one: bank and server both go from 3 to 4 and
        // the panel's foreground is hidden.
        panel.OnVideoPressed();
        EngineHost.Step(3);

        Assert.Equal(4, player.bank[ItemType.vitality]);
        Assert.Equal(4, PlayFabLocalServer.VirtualCurrency["VT"]);
        Assert.False(panel.foreground.activeSelf);
    }

    [Fact]
    public void DebuggerChangesTheBankAndTheServerAndFlipsTheUnlocks()
    {
        Player player = Boot();
        PlayFab_UI_Debugger debugger = new GameObject("debugger").AddComponent<PlayFab_UI_Debugger>();
        int gold = player.bank[ItemType.gold];
        bool hero = player.currentSave.tutorialData.unlockHero;

        // Adding coin is asynchronous through the server, hence the three frames; both bank and
        // the server's GC balance end at the starting gold plus 100000.
        debugger.debugAddCoin();
        EngineHost.Step(3);
        Assert.Equal(gold + 100000, player.bank[ItemType.gold]);
        Assert.Equal(gold + 100000, PlayFabLocalServer.VirtualCurrency["GC"]);
        // Eating coin takes both balances to 0, not just back to the starting amount.
        debugger.debugEatCoin();
        EngineHost.Step(3);
        Assert.Equal(0, player.bank[ItemType.gold]);
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GC"]);
        // The unlock flip is checked with no frame stepped, so it must change the save
        // synchronously.
        debugger.toggleBottomPanelState();
        Assert.Equal(!hero, player.currentSave.tutorialData.unlockHero);
    }

    [Fact]
    public void KeysPushedTogetherGoUpInOneCallAndOnlyTheNewestWaitingValueFollows()
    {
        Boot();
        // Two hundred extra frames let uploads started by the boot finish before the data version
        // is recorded, so only this test's calls move it.
        EngineHost.Step(200);
        PlayFabTitleDataManager uploads = Singleton<PlayFabTitleDataManager>.Instance;
        uint version = PlayFabLocalServer.DataVersion;

        // Two keys pushed together raise the version by exactly one, from v to v+1, so they went
        // up in a single call.
        uploads.uploadCurrentUserTitleData(new Dictionary<string, string> { { "basic", "b1" }, { "skill", "s1" } });
        EngineHost.Step(10);
        Assert.Equal(version + 1, PlayFabLocalServer.DataVersion);
        Assert.Equal("s1", PlayFabLocalServer.UserData["skill"].Value);
        // b2 and b3 are pushed while nothing has gone up yet; 60 frames later basic still reads
        // b1, so the push waits rather than going out at once.
        uploads.uploadCurrentUserTitleData(new Dictionary<string, string> { { "basic", "b2" } });
        uploads.uploadCurrentUserTitleData(new Dictionary<string, string> { { "basic", "b3" } });
        EngineHost.Step(60);
        Assert.Equal("b1", PlayFabLocalServer.UserData["basic"].Value);
        // After 120 more frames basic reads b3 and the version is v+2, one call above the first
        // batch, so b2 was replaced in the queue and never sent on its own.
        EngineHost.Step(120);

        Assert.Equal("b3", PlayFabLocalServer.UserData["basic"].Value);
        Assert.Equal(version + 2, PlayFabLocalServer.DataVersion);
    }

    [Fact]
    public void LabDebugSetsEveryCardLevelAndZeroForgetsThem()
    {
        Player player = Boot();
        UI_LaboratoryPanel lab = new GameObject("lab").AddComponent<UI_LaboratoryPanel>();
        lab.zombieCardPanel = Child(lab.gameObject, "zombie cards").transform;
        lab.propCardPanel = Child(lab.gameObject, "prop cards").transform;

        // Thirty frames let the level change reach every zombie card, which is checked for each
        // tier of each pooled zombie.
        lab.debugSetCardLevel(9);
        EngineHost.Step(30);
        Assert.NotEmpty(Singleton<ZombiePool>.Instance.zombies);
        foreach (Zombie z in Singleton<ZombiePool>.Instance.zombies)
        {
            foreach (ZombieData.ZombieCardStructure tier in z.BaseData.tiers)
            {
                Assert.Equal(9, player.currentSave.getZombieCardMetaData(z.Name, tier.associatedTier).cardLevel);
            }
        }
        Assert.NotEmpty(player.currentSave.upData.researchSaveData);
        // Asking for level 9 leaves every research card at 7, not 9, and the test pins that value.
        Assert.All(player.currentSave.upData.researchSaveData, research => Assert.Equal(7, research.cardLevel));

        // Level 0 takes effect without a frame: known zombies are cleared and every research card
        // is back at 0 and marked new.
        lab.debugSetCardLevel(0);
        Assert.Empty(player.currentSave.zombieData.knownZombies);
        Assert.All(player.currentSave.upData.researchSaveData, research => Assert.True(research.cardLevel == 0 && research.isNew));
    }

    [Fact]
    public void GachaStressRunStopsAtTheFirstFailedDrawAndCanStartAgain()
    {
        UILog log = new GameObject("log").AddComponent<UILog>();
        log.text = Child(log.gameObject, "text").AddComponent<Text>();
        log.close_button = Child(log.gameObject, "close").AddComponent<Button>();
        log.confirm_button = Child(log.gameObject, "confirm").AddComponent<Button>();
        // The confirm button gets a TextMeshPro label child, which the log is given to read.
        Child(log.confirm_button.gameObject, "label").AddComponent<TMPro.TextMeshProUGUI>();
        log.foreground = Child(log.gameObject, "foreground");
        log.background = Child(log.gameObject, "background");
        Singleton<UIGlobalCanvas>.Instance.uiLog = log;
        new GameObject("panels").AddComponent<UI_PanelController>();
        GatchaShop shop = new GameObject("shop").AddComponent<GatchaShop>();
        shop.normal = Child(shop.gameObject, "normal").AddComponent<InputField>();
        shop.precious = Child(shop.gameObject, "precious").AddComponent<InputField>();
        shop.ultimate = Child(shop.gameObject, "ultimate").AddComponent<InputField>();
        shop.tenlian = Child(shop.gameObject, "tenlian").AddComponent<InputField>();
        // A non-numeric normal count and a precious count of 2 are the inputs; the first status
        // line reads Normal: 0, Precious: 1.
        shop.normal.text = "many";
        shop.precious.text = "2";
        string logFile = Path.Combine(Application.persistentDataPath, "log.txt");
        // The log file is deleted first so the dust total read afterwards comes only from this
        // run.
        File.Delete(logFile);

        shop.StartRepeatingTest();
        Assert.Equal("Normal: 0, Precious: 1", log.text.text);
        // Within 240 frames the run stops and its status ends with Interrupted, and the file
        // reports a dust total of 0.
        EngineHost.Step(240);

        Assert.EndsWith("Interrupted", log.text.text);
        Assert.Contains("Total dust: 0", File.ReadAllText(logFile));
        // Starting again shows the same first status line, so the counters start over rather than
        // carrying on from the stopped run.
        shop.StartRepeatingTest();
        Assert.Equal("Normal: 0, Precious: 1", log.text.text);
    }

    // The game controller's player, as the boot sets it, with a hero of each id in order.
    static Player PlayerOfTheGame(params int[] heroIds)
    {
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // Disabling the controller stops its Update, so no boot runs and the hand-built player
        // below stays in place.
        game.enabled = false;
        Player player = game.gameObject.AddComponent<Player>();
        // CurrentPlayer is set through reflection, as a boot would set it, so components that ask
        // the controller for the player get this one.
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        foreach (int id in heroIds)
        {
            Hero hero = new Hero("hero" + id);
            // Only the id, name and base high-level health are filled in; the rest of the hero
            // data keeps its defaults.
            hero.LoadData(new HeroData { id = id, name = "hero" + id, BaseHighLvlHealth = 100 });
            player.heroSequence.AddHero(hero);
        }
        return player;
    }

    // The battle's one stage, of the given level. It wakes after the battle start, whose stage part needs the stage
    // scene's contents.
    static LevelLogic SleepingStage(BattleController battle, int levelId)
    {
        GameObject stageObject = new GameObject("stage");
        // The stage stays inactive until a test wakes it, after the battle-start event, which is
        // the order this helper's comment calls for.
        stageObject.SetActive(false);
        LevelLogic stage = stageObject.AddComponent<LevelLogic>();
        stage.LevelID = levelId;
        // The private stage list is replaced with a one-item list, so the battle sees only this
        // stage.
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, new List<LevelLogic> { stage });
        return stage;
    }

    [Fact]
    public void ClownIntroHoldsInputFromBattleStartUntilPhaseOneIsIntroduced()
    {
        Player player = PlayerOfTheGame(10003, 10001);
        InputController input = new GameObject("input").AddComponent<InputController>();
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        LevelLogic stage = SleepingStage(battle, 3);
        ClownIntroTutorial tutorial = new GameObject("clown intro").AddComponent<ClownIntroTutorial>();
        tutorial.LevelID = 3;
        // One frame lets the tutorial start and hook the battle events before the test raises
        // them.
        EngineHost.Step();

        ((Action)typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))();
        // Right at battle start the clown intro is marked seen in the save and input is turned
        // off, before any stage phase has begun.
        Assert.True(player.currentSave.tutorialData.clownIntro);
        Assert.False(input.canInput);
        stage.gameObject.SetActive(true);
        stage.EnterPhase(1);
        // After 50 frames into phase 1 the tutorial still holds input; 20 more frames end it, give
        // input back and leave the first hero of the sequence current.
        EngineHost.Step(50);
        Assert.True(battle.inTutorial);
        Assert.False(input.canInput);
        EngineHost.Step(20);

        Assert.False(tutorial.enabled);
        Assert.False(battle.inTutorial);
        Assert.True(input.canInput);
        Assert.Equal(10003, player.heroSequence.CurrentHero.ID);
    }

    [Fact]
    public void SwitchHeroTutorialGivesBackFullSpeedOnceTheHeroIsSwitched()
    {
        Player player = PlayerOfTheGame(10001, 10003);
        InputController input = new GameObject("input").AddComponent<InputController>();
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        LevelLogic stage = SleepingStage(battle, 3);
        GameObject utilityObject = new GameObject("utility");
        PinballUtility utility = utilityObject.AddComponent<PinballUtility>();
        utility.slowMotion = utilityObject.AddComponent<SlowMotion>();
        BattleUILogic ui = new GameObject("battle ui").AddComponent<BattleUILogic>();
        ui.focusMask = Child(ui.gameObject, "focus").AddComponent<RectTransform>();
        GameObject reload = Child(ui.gameObject, "reload");
        reload.SetActive(false);
        ui.battleButtonReload = reload.AddComponent<BattleButtonReload>();
        ui.battleButtonReload.button = reload.AddComponent<Button>();
        reload.SetActive(true);
        GameObject icon = Child(ui.gameObject, "icon");
        icon.SetActive(false);
        ui.heroSequenceUI.iconPrefab = icon.AddComponent<UIHeroIconInBattle>();
        ui.heroSequenceUI.iconPrefab.icon = icon.AddComponent<Image>();
        ui.heroSequenceUI.iconParent = ui.transform;
        // Hero icons are built from the player's two heroes, using an inactive prefab so clones do
        // not wake while being set up.
        ui.heroSequenceUI.Build(player.heroSequence.heros);
        new GameObject("screen mask").AddComponent<Image>().gameObject.AddComponent<UITutorialScreenMask>();
        UIGlobalCanvas canvas = Singleton<UIGlobalCanvas>.Instance;
        canvas.gameObject.AddComponent<RectTransform>();
        canvas.uiMentor = MetaScreenTests.Make<UIMentor>();
        canvas.uiMentor.gameObject.AddComponent<RectTransform>();
        new GameObject("audio").AddComponent<AudioDictionary>();
        GameObject finger = new GameObject("finger");
        finger.AddComponent<RectTransform>();
        Child(finger, "hand").AddComponent<Animator>();
        SwitchHeroTutorial tutorial = new GameObject("switch hero").AddComponent<SwitchHeroTutorial>();
        tutorial.LevelID = 3;
        tutorial.fingerPrefab = finger;
        EngineHost.Step();

        stage.gameObject.SetActive(true);
        stage.EnterPhase(1);
        // A hundred frames into phase 1 the tutorial is running and the game is paused at time
        // scale 0.
        EngineHost.Step(100);
        Assert.True(battle.inTutorial);
        Assert.Equal(0f, Time.timeScale);
        // the battle's own switch handling needs a cannon
        battle.enabled = false;
        // Index 1 picks the second hero in the sequence; three frames later the tutorial is over,
        // input is back and time runs at full speed.
        player.heroSequence.ChooseHero(1);
        EngineHost.Step(3);

        Assert.False(battle.inTutorial);
        Assert.True(input.canInput);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EnergyTutorialOfAnotherLevelLeavesTheInputOnAtBattleStart()
    {
        Player player = PlayerOfTheGame();
        InputController input = new GameObject("input").AddComponent<InputController>();
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        // The stage is level 5 while the tutorial belongs to level 3, so battle start must leave
        // the energy flag unset and input on.
        LevelLogic stage = SleepingStage(battle, 5);
        // the energy tutorial, not yet seen, belongs to level 3
        EnergyTutorial tutorial = new GameObject("energy tutorial").AddComponent<EnergyTutorial>();
        tutorial.LevelID = 3;
        EngineHost.Step();

        ((Action)typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))();
        EngineHost.Step();

        Assert.False(player.currentSave.tutorialData.energy);
        Assert.True(input.canInput);
    }

    [Fact]
    public void MidlineLessonEndedBySingleFlipperPressesGivesNoPraiseForALaterDoublePress()
    {
        PlayerOfTheGame();
        InputController input = new GameObject("input").AddComponent<InputController>();
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        LevelLogic stage = SleepingStage(battle, 3);
        GameObject utilityObject = new GameObject("utility");
        PinballUtility utility = utilityObject.AddComponent<PinballUtility>();
        utility.slowMotion = utilityObject.AddComponent<SlowMotion>();
        utility.movieMaskPrefab = new GameObject("movie mask").AddComponent<MovieMaskGroup>().gameObject;
        utility.canvas = new GameObject("canvas").AddComponent<Canvas>();
        BattleUILogic ui = new GameObject("battle ui").AddComponent<BattleUILogic>();
        ui.gameObject.AddComponent<RectTransform>();
        ui.focusMask = Child(ui.gameObject, "focus").AddComponent<RectTransform>();
        new GameObject("screen mask").AddComponent<Image>().gameObject.AddComponent<UITutorialScreenMask>();
        UIGlobalCanvas canvas = Singleton<UIGlobalCanvas>.Instance;
        canvas.waitingPanel = MetaScreenTests.Make<UI_LoadingPanel>();
        canvas.waitingPanel.foreground.SetActive(false);
        canvas.gameObject.AddComponent<RectTransform>();
        canvas.uiMentor = MetaScreenTests.Make<UIMentor>();
        canvas.uiMentor.gameObject.AddComponent<RectTransform>();
        new GameObject("audio").AddComponent<AudioDictionary>();
        // the main ball is in the air
        GameObject ball = new GameObject("ball");
        ball.transform.position = new Vector3(0f, 3f, 1f);
        ball.AddComponent<Rigidbody>().useGravity = false;
        ball.AddComponent<PinballPhysicalLogic>();
        battle.MainBall = ball.AddComponent<PinballGameLogic>();
        // One flipper for each side is created, each tagged with its slot.
        new GameObject("left flipper").AddComponent<FlipperPhysicalLogic>().slot = ShipItemSlot.left;
        new GameObject("right flipper").AddComponent<FlipperPhysicalLogic>().slot = ShipItemSlot.right;
        GameObject touch = new GameObject("touch");
        touch.AddComponent<RectTransform>();
        MidlineTutorial tutorial = new GameObject("midline").AddComponent<MidlineTutorial>();
        tutorial.LevelID = 3;
        tutorial.touchFX = touch;
        // A plain tutorial component is used only to hold the tutorial slot while phase 3 begins.
        TutorialComponent other = new GameObject("another lesson").AddComponent<TutorialComponent>();
        EngineHost.Step();

        ((Action)typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))();
        // phase 3 comes while another lesson runs, which ends before the midline cinematic
        other.EnterTutorial();
        stage.gameObject.SetActive(true);
        stage.EnterPhase(3);
        other.CompleteTutorial();
        // The cinematic runs 70 frames and then two more after its end, giving the midline lesson
        // time to start once the other lesson has finished.
        battle.EnterCinematic();
        EngineHost.Step(70);
        battle.ExitCinematic();
        EngineHost.Step(2);
        // the player taps the mentor's words away
        Vector3 tap = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Alternates press and release every 10 frames, up to 100 times, until the mentor is gone;
        // the final release makes sure no press is left held down.
        for (int i = 0; i < 100 && canvas.uiMentor.isShowing; i++)
        {
            Input.SetMouse(tap, i % 2 == 0);
            EngineHost.Step(10);
        }
        Input.SetMouse(tap, false);
        EngineHost.Step(3);
        // Input must be back once the mentor's words are dismissed, before any flipper press.
        Assert.True(input.canInput);

        // two single presses end the lesson; a double press comes later
        FieldInfo single = typeof(FlipperPhysicalLogic).GetField("OnSingleFlippersPressed", BindingFlags.NonPublic | BindingFlags.Static);
        ((Action)single.GetValue(null))();
        ((Action)single.GetValue(null))();
        // Two single presses end the lesson straight away, with the mentor hidden and no frame
        // stepped.
        Assert.False(canvas.uiMentor.isShowing);
        ((Action)typeof(FlipperPhysicalLogic).GetField("OnBothFlippersPressed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Invoke();
        EngineHost.Step(3);

        Assert.False(canvas.uiMentor.isShowing);
    }

    [Fact]
    public void ZombieShieldTutorialSeenInAnEarlierBattleDoesNotStartAgain()
    {
        Player player = PlayerOfTheGame();
        // The shield tutorial is already marked seen, as if in an earlier battle, so phase 1 must
        // not put the battle into tutorial mode.
        player.currentSave.tutorialData.zShield = true;
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        LevelLogic stage = SleepingStage(battle, 3);
        new GameObject("shield tutorial").AddComponent<ZombieShieldTutorial>().LevelID = 3;
        EngineHost.Step();

        ((Action)typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))();
        stage.gameObject.SetActive(true);
        stage.EnterPhase(1);
        EngineHost.Step();

        Assert.False(battle.inTutorial);
    }

    [Fact]
    public void FirstBallDropTutorialGivesBackFullSpeedOnceTheMentorHasSpoken()
    {
        Player player = PlayerOfTheGame();
        // The prologue level is marked done and the battle is set in its stage state, so the
        // ball-drop lesson is allowed to run.
        player.currentSave.tutorialData.prologueLevel = true;
        InputController input = new GameObject("input").AddComponent<InputController>();
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        battle.CurrentBattleState = BattleController.State.inStage;
        GameObject utilityObject = new GameObject("utility");
        PinballUtility utility = utilityObject.AddComponent<PinballUtility>();
        utility.slowMotion = utilityObject.AddComponent<SlowMotion>();
        BattleUILogic ui = new GameObject("battle ui").AddComponent<BattleUILogic>();
        ui.focusMask = Child(ui.gameObject, "focus").AddComponent<RectTransform>();
        GameObject skill = Child(ui.gameObject, "skill");
        skill.SetActive(false);
        ui.battleButtonSkill = skill.AddComponent<BattleButtonSkill>();
        ui.battleButtonSkill.button = Child(skill, "button").AddComponent<Button>();
        skill.SetActive(true);
        new GameObject("screen mask").AddComponent<Image>().gameObject.AddComponent<UITutorialScreenMask>();
        UIGlobalCanvas canvas = Singleton<UIGlobalCanvas>.Instance;
        canvas.globalImage = new GameObject("global image").AddComponent<Image>();
        canvas.waitingPanel = MetaScreenTests.Make<UI_LoadingPanel>();
        canvas.waitingPanel.foreground.SetActive(false);
        new GameObject("audio").AddComponent<AudioDictionary>();
        canvas.gameObject.AddComponent<RectTransform>();
        canvas.uiMentor = MetaScreenTests.Make<UIMentor>();
        canvas.uiMentor.gameObject.AddComponent<RectTransform>();
        new GameObject("ball drop tutorial").AddComponent<FirstBallDropTutorial>();
        EngineHost.Step();

        // the ball falls out of the field for the first time
        ((Action<PinballGameLogic>)typeof(PinballGameLogic).GetField("OnBallOutOfBounds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))(null);
        EngineHost.Step(3);
        Assert.True(canvas.uiMentor.isShowing);
        // While the mentor speaks, time runs at 0.1 and input is off.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.False(input.canInput);
        // the player taps the mentor's words away
        Vector3 tap = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Press and release alternate every 10 frames, up to 100 times, until the mentor's words
        // are tapped away.
        for (int i = 0; i < 100 && canvas.uiMentor.isShowing; i++)
        {
            Input.SetMouse(tap, i % 2 == 0);
            EngineHost.Step(10);
        }
        Input.SetMouse(tap, false);
        EngineHost.Step(3);

        // Once dismissed, the lesson is marked seen, input is back and time returns to 1.
        Assert.True(player.currentSave.tutorialData.ballDrop);
        Assert.True(input.canInput);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void MercenaryTutorialPointsAtItsBoosterAndEndsWhenItIsBought()
    {
        Player player = PlayerOfTheGame();
        // The current level point is 8, finished, and is also the farthest reached, with the
        // mercenary unlocked and 50 gems in the bank; this is the state in which the purchase
        // lesson runs.
        Singleton<GlobalGameController>.Instance.currentLevelPointData = new LevelPointProgressData { id = 8, st = LevelStatus.hasFinished };
        player.currentSave.tutorialData.unlockPbMercenary = true;
        player.currentSave.mapData.farthestLevelPointId = 8;
        player.setBank(ItemType.gems, 50);
        GameObject overlayObject = new GameObject("overlay");
        // The overlay and its five ark buttons are built while inactive, so it wakes with every
        // button and mask already assigned.
        overlayObject.SetActive(false);
        UI_CanvasOverlay overlay = overlayObject.AddComponent<UI_CanvasOverlay>();
        overlay.arkButtonsBar = Child(overlayObject, "ark bar");
        UI_ArkPanelButton[] ark = new UI_ArkPanelButton[5];
        for (int i = 0; i < ark.Length; i++)
        {
            ark[i] = Child(overlay.arkButtonsBar, "ark " + i).AddComponent<UI_ArkPanelButton>();
            ark[i].button = ark[i].gameObject.AddComponent<Button>();
        }
        overlay.ShopButton = ark[0]; overlay.QuestButton = ark[1]; overlay.HeroButton = ark[2]; overlay.UpgradesButton = ark[3]; overlay.AccountButton = ark[4];
        overlay.replaceButton = Child(overlayObject, "replace").AddComponent<Button>();
        overlay.avoidTouchMask = Child(overlayObject, "avoid touch");
        overlayObject.SetActive(true);
        MapCanvas map = new GameObject("map canvas").AddComponent<MapCanvas>();
        map.canvasOverlay = Child(map.gameObject, "overlay canvas").AddComponent<Canvas>();
        map.screenFocusMask = Child(map.gameObject, "focus").AddComponent<Image>();
        new GameObject("screen mask").AddComponent<Image>().gameObject.AddComponent<UITutorialScreenMask>();
        GameObject finger = new GameObject("finger");
        Child(finger, "hand").AddComponent<Animator>();
        GameObject panel = new GameObject("prebattle");
        // The prebattle panel stays inactive until the booster has its item, so the tutorial on it
        // wakes with a filled mercenary button.
        panel.SetActive(false);
        panel.AddComponent<Button>();
        UIPrebattleItemMercenaryTutorial tutorial = panel.AddComponent<UIPrebattleItemMercenaryTutorial>();
        tutorial.fingerPrefab = finger;
        GameObject booster = Child(panel, "mercenary");
        booster.SetActive(false);
        UIPreBattlePurchaseButtons boosterButton = booster.AddComponent<UIPreBattlePurchaseButtons>();
        boosterButton.button = booster.AddComponent<Button>();
        boosterButton.priceText = Child(booster, "price").AddComponent<Text>();
        boosterButton.selectedMark = Child(booster, "selected");
        booster.SetActive(true);
        boosterButton.setItem(new PrebattleItemMercenary());

        panel.SetActive(true);
        // Two frames after the panel opens, the lesson is marked in the save, the shared
        // prebattle-tutorial flag is on, one pointing finger is under the overlay canvas and the
        // replace button is shown.
        EngineHost.Step(2);
        Assert.True(player.currentSave.tutorialData.buyPbMencenary);
        Assert.True(UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial);
        Assert.Single(map.canvasOverlay.transform.GetComponentsInChildren<Animator>());
        Assert.True(overlay.replaceButton.gameObject.activeSelf);
        // Clicking the replace button with null event data stands for the purchase; the booster is
        // selected, the flag is off and the touch mask hidden, all without a frame.
        overlay.replaceButton.OnPointerClick(null);

        Assert.True(boosterButton.selectedMark.activeSelf);
        Assert.False(UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial);
        Assert.False(overlay.avoidTouchMask.activeSelf);
        // The finger is checked only after a frame because Unity destroys objects at the end of
        // the frame, not at once.
        EngineHost.Step();
        Assert.Empty(map.canvasOverlay.transform.GetComponentsInChildren<Animator>());
    }

    [Fact]
    public void PaidPurchaseIsDeliveredAgainAtEachStartUntilConfirmed()
    {
        UnityPurchasing.Prices["gems_pack"] = 0.99m;
        List<string> bought = new List<string>();
        Action<string> onBought = id => bought.Add(id);
        // The static callback is hooked in try and unhooked in finally, so it cannot keep
        // recording into a later test.
        Purchaser.onPurchaserCallback += onBought;
        UnityPurchasing.PaymentsAccepted = true;
        try
        {
            Purchaser purchaser = Singleton<Purchaser>.Instance;
            purchaser.addProduct("gems_pack", ProductType.Consumable);
            purchaser.InitPurchaser(ok => { });
            purchaser.BuyRealMoneyItem("gems_pack");
            Assert.Equal(new[] { "gems_pack" }, bought);

            // Calling InitPurchaser again plays a restart: the unconfirmed purchase is delivered a
            // second time, giving a count of 2.
            purchaser.InitPurchaser(ok => { });
            Assert.Equal(2, bought.Count);
            // After confirmation another start delivers nothing, so the count stays at 2.
            purchaser.ConfirmPendingPurchase();
            purchaser.InitPurchaser(ok => { });
            Assert.Equal(2, bought.Count);
        }
        finally
        {
            UnityPurchasing.PaymentsAccepted = false;
            Purchaser.onPurchaserCallback -= onBought;
        }
    }

    [Fact]
    public void EconomySheetGivesEachStarItsRewardsAndXpAndSavesTheMap()
    {
        string dir = Path.Combine(Path.GetTempPath(), "economy-" + Guid.NewGuid().ToString("N"));
        // The folder for the map file's relative path is created under the temp folder, and the
        // working directory is moved there so the reader saves the map there; the next test's
        // constructor moves it back.
        Directory.CreateDirectory(Path.Combine(dir, Path.GetDirectoryName(MapLevelDataList.path)));
        Directory.SetCurrentDirectory(dir);
        File.WriteAllText("sheet.xml", "<sheetData><row><c r=\"C1\"><v>10</v></c></row>"
            + "<row><c r=\"C2\"><v>1</v></c><c r=\"D2\"><v>2</v></c></row><row><c r=\"C7\"><v>40</v></c><c r=\"D12\"><v>9</v></c></row>"
            + "<row><c r=\"C15\"><v>2.6</v></c><c r=\"D16\"><v>7</v></c></row><row><c r=\"C50\"><v>5</v></c></row></sheetData>");
        LevelPointMetaData level = new LevelPointMetaData { id = 10 };
        // The level gets two empty reward slots, one for each reward list the assertions read.
        level.starRatingParameters.rewards.Add(new RewardListData());
        level.starRatingParameters.rewards.Add(new RewardListData());
        MapLevelDataList map = new MapLevelDataList();
        map.levelMetaDataList.Add(level);

        ZombieRollerz.Utility.EconomyDataReader.Load("sheet.xml", map);

        StarRatingDynamicParameters stars = level.starRatingParameters;
        // Slot 0 is expected as gold 3 then gems 5, in that order, and slot 1 as gems 7, with
        // normal xp 120 and elite xp 27; these values pin how the reader turns the cells above
        // into rewards.
        Assert.Equal(new[] { (ItemType.gold, 3), (ItemType.gems, 5) }, stars.rewards[0].rewardList.ConvertAll(r => (r.myRewardType, r.amount)));
        Assert.Equal((ItemType.gems, 7), (stars.rewards[1].rewardList[0].myRewardType, stars.rewards[1].rewardList[0].amount));
        Assert.Equal(120, stars.normalXp);
        Assert.Equal(27, stars.eliteXp);
        // Checking the text of the saved map file shows the reader wrote the updated values back,
        // not just changed the objects in memory.
        Assert.Contains("\"eliteXp\": 27", File.ReadAllText(MapLevelDataList.path));
    }

    [Fact]
    public void CutShortMetaFileReadsAsANewPlayers()
    {
        string file = Path.Combine(Application.persistentDataPath, "player_meta_" + Application.platform + ".json");
        // Any meta file already present is kept so finally can write it back, or delete the one
        // this test made if there was none.
        string before = File.Exists(file) ? File.ReadAllText(file) : null;
        try
        {
            PlayerSaveIO.Save(new PlayerMetaInfo { savedID = "abc" });
            Assert.Equal("abc", PlayerSaveIO.LoadMeta().savedID);
            string json = File.ReadAllText(file);
            // Cutting the JSON to half its length makes it unreadable; loading must then return a
            // meta with no saved id, as for a new player, instead of throwing.
            File.WriteAllText(file, json.Substring(0, json.Length / 2));

            Assert.True(string.IsNullOrEmpty(PlayerSaveIO.LoadMeta().savedID));
        }
        finally
        {
            if (before == null) File.Delete(file); else File.WriteAllText(file, before);
        }
    }
}

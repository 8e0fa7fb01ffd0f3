/*
 * Builds a battle the way the game's scenes would hold it and plays it by stepping the frame loop.
 * EnterBattle sets up the game-wide singletons (player, hero, zombie pool, catalogs, global
 * canvas), builds a level with one or more stages and asks GlobalGameController to enter it. As
 * each scene loads, OnSceneLoaded builds its objects, BuildBattleScene for the battle scene and
 * BuildStage for each stage scene, filling the fields the tests read. The constructor and Dispose
 * reset the engine host, so each test starts from an empty world. EnterBattle and BuildStage read
 * partner and alertOnStart, so a test sets them before calling EnterBattle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A battle played through BattleController: the battle scene's objects made as the scene holds
/// them, a stage with a group of zombies, and the frame loop stepped.
/// </summary>
public partial class BattleFlowTests : IDisposable
{
    /// <summary>
    /// The battle scene's controller, set when BuildBattleScene runs; BuildStage reads it, so the
    /// battle scene must be built before any stage.
    /// </summary>
    BattleController battle;
    /// <summary>
    /// Overwritten by each BuildStage, so for a one-stage level it is that stage.
    /// </summary>
    LevelLogic stage;
    /// <summary>
    /// Set by BuildBattleScene, as ui is; player is set by NewPlayer and hero by EnterBattle.
    /// </summary>
    CannonLogic cannon;
    Player player;
    Hero hero;
    BattleUILogic ui;
    /// <summary>
    /// BuildStage copies this into each stage's phase group; when true, the stage's zombie is
    /// alerted at start and walks at the ship.
    /// </summary>
    bool alertOnStart;
    // A second hero of the deck, when set.
    Hero partner;

    /// <summary>
    /// xUnit makes a fresh instance for each test, so each test starts from a reset engine host.
    /// </summary>
    public BattleFlowTests()
    {
        EngineHost.Reset();
        new GlobalSettings();
    }

    public void Dispose()
    {
        // sceneLoaded is a static event: if the handler stayed, later scene loads would still
        // build into this finished test's objects.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        EngineHost.Reset();
    }

    /// <summary>
    /// With worldPositionStays false the child keeps an identity local transform under its parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// A hero's prefab with its caster, and its ball's.
    /// </summary>
    static void HeroPrefab<TCaster>(string name, string ball) where TCaster : HeroSpellCaster
    {
        // Components are added to the prefab object Resources.Load returns, so every instance
        // spawned from it carries them.
        GameObject prefab = Resources.Load<GameObject>("Prefabs/Heroes/" + name);
        prefab.AddComponent<EffectableObject>().immunedElementType = new List<ElementType>();
        prefab.AddComponent<DamagableHeroLogic>();
        GameObject model = Child(prefab, "Model");
        model.AddComponent<Animator>();
        model.AddComponent<HeroAnimCallback>();
        prefab.AddComponent<HeroAnimLogic>();
        prefab.AddComponent<MoveToAnimation>();
        prefab.AddComponent<TCaster>();
        prefab.AddComponent<HeroLogic>();
        GameObject ballPrefab = Resources.Load<GameObject>("Prefabs/Pinballs/" + ball);
        // The ball is on the Pinball layer with the player tag, has a gravity-free rigidbody and a
        // sphere collider of radius 0.5, and its damage parameters are all 1.
        ballPrefab.layer = LayerMask.NameToLayer("Pinball");
        ballPrefab.tag = GlobalSettings.tag_player;
        ballPrefab.AddComponent<Rigidbody>().useGravity = false;
        ballPrefab.AddComponent<SphereCollider>().radius = 0.5f;
        ballPrefab.AddComponent<PinballPhysicalLogic>();
        ballPrefab.AddComponent<PinballGameLogic>().damageParam = new DamageCalculator.Param(1f, 1f, 1f, 1f);
    }

    static Zombie ZombieData(string name)
    {
        Zombie zombie = new Zombie(name);
        // Every zombie gets the same stats; its attack range of 1 is what makes the alerted farmer
        // stop at z = -1.5 in the walk test.
        zombie.LoadData(new ZombieData { name = name, prefab = "Prefabs/Zombies/" + name, Element = ElementType.Nature, Health = 100, Attack = 10, Defense = 5, MovementSpeed = 1, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1, score = 100, tiers = new List<ZombieData.ZombieCardStructure>() });
        return zombie;
    }

    /// <summary>
    /// A zombie as its prefab is made.
    /// </summary>
    static GameObject Zombie(GameObject go, string name)
    {
        go.layer = LayerMask.NameToLayer("Enemy");
        GameObject model = Child(go, "Model");
        model.AddComponent<Animator>();
        model.AddComponent<ZombieAnimCallback>();
        model.AddComponent<SkinnedMeshRenderer>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<ZombieAnimLogic>();
        go.AddComponent<EffectableObject>().immunedElementType = new List<ElementType>();
        go.AddComponent<ElementOwner>();
        go.AddComponent<BasicCharacterMove>();
        go.AddComponent<NormalBounceLogic>();
        ZombieLogic logic = go.AddComponent<ZombieLogic>();
        logic.zombieName = name;
        logic.fx_elite_eyes = new GameObject[0];
        logic.tier_2_objects = new GameObject[0];
        logic.tier_3_objects = new GameObject[0];
        BasicCharacterMeleeAttack melee = go.AddComponent<BasicCharacterMeleeAttack>();
        // A bitmask of the Default layer only: new GameObjects, and so Child's objects, start on
        // that layer, which makes the ship's stim point hittable.
        melee.attackableLayer = 1 << LayerMask.NameToLayer("Default");
        melee.attackableUnitSpaceType = UnitSpaceType.ground;
        DamagableZombieLogic damagable = go.AddComponent<DamagableZombieLogic>();
        damagable.canBeDamagedByBall = true;
        damagable.enrageThreshold = new float[0];
        damagable.doShowDamage = false;
        return go;
    }

    /// <summary>
    /// The game controller with its player and settings; the boot (sign-in, saves) is left out.
    /// </summary>
    GlobalGameController NewPlayer()
    {
        // With the controller disabled Unity does not call its Start or Update, so the boot does
        // not run and this code builds its state instead.
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        game.enabled = false;
        player = game.gameObject.AddComponent<Player>();
        // The controller's properties are set directly through reflection, in place of what the
        // boot would load.
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        typeof(GlobalGameController).GetProperty("CurrentGlobalSetting").SetValue(game, new GlobalSettings());
        return game;
    }

    /// <summary>
    /// The game-wide objects: the player with one hero, the zombie data and the global canvas.
    /// Then a level (point 5, normal with one stage at normal difficulty unless told) is entered as the map does; the
    /// scenes' objects are made as they load.
    /// </summary>
    LevelPointProgressData EnterBattle(LevelMode mode = LevelMode.normal, int stages = 1, LevelDifficulty difficulty = LevelDifficulty.normal)
    {
        GlobalGameController game = NewPlayer();
        // The first hero takes id 1; partner is added second, whatever the test left in it.
        hero = new Hero("Knight");
        hero.LoadData(new HeroData { id = 1, name = "Knight", prefab = "Prefabs/Heroes/Knight", defaultBall = "fire", Element = ElementType.Fire, BaseHighLvlHealth = 100, BaseHighLvlAttack = 50, BaseHighLvlMagic = 20 });
        player.heroSequence.AddHero(hero);
        player.heroSequence.AddHero(partner);
        // The hero's prefab and its ball's.
        HeroPrefab<HeroSpellCaster>("Knight", "fire");
        // The ball's disappearance effect, attached after HeroPrefab has set up the ball prefab.
        Resources.Load<GameObject>("Prefabs/Pinballs/fire").GetComponent<PinballGameLogic>().particle_ball_disappear = Resources.Load<GameObject>("Prefabs/Particles/Particle_Ball_Disappear");
        // Pool entries for the farmer and the villager, which BuildStage builds directly in the
        // stage.
        Singleton<ZombiePool>.Instance.zombies.Add(ZombieData("Farmer"));
        Singleton<ZombiePool>.Instance.zombies.Add(ZombieData("Villager"));
        // The zombie a dead villager turns into.
        Singleton<ZombiePool>.Instance.zombies.Add(ZombieData("Boy"));
        // Boy's prefab is set up as a zombie here because no stage builds one.
        Zombie(Resources.Load<GameObject>("Prefabs/Zombies/Boy"), "Boy");
        // The boot's data: configuration files, the catalog's items, skills, research and statistics.
        typeof(GlobalGameController).GetMethod("LoadConfiguration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        // After the configuration is loaded, the item, skill and research pools and the statistics
        // are initialised as the boot would do it.
        Singleton<ItemPool>.Instance.Init(ItemPool.LoadCatalog());
        Singleton<SkillPool>.Instance.Init();
        Singleton<ResearchPool>.Instance.Init();
        Singleton<Statistics>.Instance.Init();

        UIGlobalCanvas canvas = Singleton<UIGlobalCanvas>.Instance;
        // Each global canvas part gets a bare object with its component; the mentor and the
        // interlude start switched off.
        canvas.loadingPage = Child(canvas.gameObject, "LoadingPage").AddComponent<LoadingPage>();
        GameObject mentor = Child(canvas.gameObject, "Mentor");
        mentor.SetActive(false);
        canvas.uiMentor = mentor.AddComponent<UIMentor>();
        canvas.uiInterlude = Child(canvas.gameObject, "Interlude").AddComponent<UIInterlude>();
        canvas.uiInterlude.gameObject.SetActive(false);
        canvas.gameObject.AddComponent<UI_PanelController>();
        canvas.uiLog = Child(canvas.gameObject, "Log").AddComponent<UILog>();
        canvas.uiLog.foreground = Child(canvas.uiLog.gameObject, "Foreground");
        canvas.uiLog.background = Child(canvas.uiLog.gameObject, "Background");
        canvas.uiLog.close_button = Child(canvas.uiLog.gameObject, "Close").AddComponent<Button>();

        DynamicLevelGenerationData level = new DynamicLevelGenerationData();
        level.levelMode = mode;
        level.fixedDifficulty = difficulty;
        level.fixedLevelAmount = stages;
        level.challengeDataList = new List<LevelChallengeData>();
        for (int i = 1; i <= stages; i++)
        {
            // Stages are named Stage_1, Stage_2 and so on, the prefix OnSceneLoaded looks for when
            // it builds each stage scene.
            level.SpecifiedLevels.Add(new SpecifiedLevelData { name = "Stage_" + i, id = i });
        }
        // Each star's reward: 100, 200, 300 gold.
        level.starRatingParameters = new StarRatingDynamicParameters();
        for (int i = 0; i < 3; i++)
        {
            // i = 0, 1, 2 gives 100, 200 and 300 gold, so a three-star win banks 600.
            level.starRatingParameters.rewards.Add(new RewardListData { rewardList = new List<Reward> { new Reward(ItemType.gold, 100 * (i + 1)) } });
        }
        // The elite and challenge stars' lists, empty.
        level.starRatingParameters.Init();
        // Level point 5, not yet finished; the battle records its outcome on this object.
        LevelPointProgressData progress = new LevelPointProgressData(5, LevelStatus.unFinished);
        // Subscribed before entering, so the scene loads the entry starts are caught.
        SceneManager.sceneLoaded += OnSceneLoaded;
        game.EnterBattle(level, progress, new List<int>());
        // The fade, the stage's entrance and the cannon rolling in.
        EngineHost.Step(300);
        // Returned so a test can read what the battle recorded on it.
        return progress;
    }

    /// <summary>
    /// Called by Unity as each scene finishes loading; picks the builder by scene name and ignores
    /// other scenes such as the map.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "BattleScene")
        {
            BuildBattleScene();
        }
        else if (scene.name.StartsWith("Stage_"))
        {
            // The stage's objects belong to its own scene.
            Scene battleScene = SceneManager.GetActiveScene();
            // New GameObjects go into the active scene, so the stage scene is made active while it
            // is built and the battle scene is restored afterwards.
            SceneManager.SetActiveScene(scene);
            BuildStage(scene.name);
            SceneManager.SetActiveScene(battleScene);
        }
    }

    /// <summary>
    /// The battle scene: controller, ship, cannon, camera, UI, and the hero's ball.
    /// </summary>
    void BuildBattleScene()
    {
        new GameObject("InputController").AddComponent<InputController>();
        GameObject utility = new GameObject("PinballUtility");
        PinballUtility pinballUtility = utility.AddComponent<PinballUtility>();
        pinballUtility.slowMotion = utility.AddComponent<SlowMotion>();
        // The movie bars of the cinematic between two stages.
        pinballUtility.movieMaskPrefab = pinballUtility.moveMaskLargePrefab = Child(utility, "MovieMask").AddComponent<MovieMaskGroup>().gameObject;
        GameObject controller = new GameObject("BattleController");
        // The controller stays inactive while its components are added, so their Awake and
        // OnEnable run only once all of them and the manager fields are in place.
        controller.SetActive(false);
        controller.AddComponent<AudioSource>();
        controller.AddComponent<LevelStarRatingLogic>();
        battle = controller.AddComponent<BattleController>();
        battle.comboManager = controller.AddComponent<ComboManager>();
        battle.gameObjectPool = controller.AddComponent<GameObjectPool>();
        battle.feverManager = controller.AddComponent<HeroFeverManager>();
        controller.SetActive(true);
        new GameObject("Scenes").AddComponent<ScenesGroup>();
        GameObject cameraGroup = new GameObject("Main Camera Group");
        cameraGroup.AddComponent<CameraLogic>();
        GameObject mainCamera = Child(cameraGroup, "Main Camera");
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CameraShakeLanvirel>();

        GameObject uiObject = new GameObject("BattleUI");
        ui = uiObject.AddComponent<BattleUILogic>();
        ui.MyCanvas = uiObject.AddComponent<Canvas>();
        GameObject icon = Child(uiObject, "HeroIcon");
        // The icon object stays inactive; it serves as the hero sequence UI's icon prefab.
        icon.SetActive(false);
        ui.heroSequenceUI.iconPrefab = icon.AddComponent<UIHeroIconInBattle>();
        ui.heroSequenceUI.iconPrefab.icon = icon.AddComponent<Image>();
        ui.heroSequenceUI.iconParent = uiObject.transform;
        ui.enterStagePanel = Child(uiObject, "EnterStage");
        ui.timeCounter.text = Child(uiObject, "Time").AddComponent<Text>();
        ui.banner.phaseBanner = Child(uiObject, "PhaseBanner");
        ui.banner.phaseText = Child(ui.banner.phaseBanner, "Phase").AddComponent<Text>();
        ui.banner.bossBanner = Child(uiObject, "BossBanner");
        ui.stageClearPanel = Child(uiObject, "StageClear");
        ui.uiHeroAddXPPanel = Child(uiObject, "AddXP").AddComponent<UIHeroAddXPPanel>();
        ui.uiHeroAddXPPanel.panel = Child(ui.uiHeroAddXPPanel.gameObject, "Panel");
        // Empty by default; a test that reads XP gains gives the panel texts.
        ui.uiHeroAddXPPanel.xpTexts = new Text[0];
        BattleUILogic.PostBattlePanel post = ui.postBattlePanel;
        post.panel = Child(uiObject, "PostBattle");
        // The result page stays hidden until the battle ends; the revive and give-up tests find
        // its buttons under it.
        post.panel.SetActive(false);
        post.winTitle = Child(post.panel, "Win");
        post.loseTitle = Child(post.panel, "Lose");
        post.coinsText = Child(post.panel, "Coins").AddComponent<Text>();
        post.gemsText = Child(post.panel, "Gems").AddComponent<Text>();
        post.scoreText = Child(post.panel, "Score").AddComponent<Text>();
        post.previousScoreText = Child(post.panel, "Previous").AddComponent<Text>();
        post.extraRewardsText = Child(post.panel, "Extra").AddComponent<Text>();
        post.collectButton = Child(post.panel, "Collect").AddComponent<Button>();
        post.videoButton = Child(post.panel, "Video").AddComponent<Button>();
        post.reviveButton = Child(post.panel, "Revive").AddComponent<Button>();
        post.giveUpButton = Child(post.panel, "GiveUp").AddComponent<Button>();
        GameObject reload = Child(uiObject, "Reload");
        // Inactive while the button is attached, so BattleButtonReload wakes with its button
        // already set.
        reload.SetActive(false);
        ui.battleButtonReload = reload.AddComponent<BattleButtonReload>();
        ui.battleButtonReload.button = reload.AddComponent<Button>();
        reload.SetActive(true);
        GamePausePanel pause = Child(uiObject, "Pause").AddComponent<GamePausePanel>();
        pause.pauseButton = Child(pause.gameObject, "Button").AddComponent<Button>();
        pause.pauseScreen = Child(pause.gameObject, "Screen");

        GameObject ship = new GameObject("Ship");
        Child(ship, "CannonPosition");
        Child(ship, "CameraPosition");
        Child(ship, "ArkRushParticlePosition");
        ShipLogic shipLogic = ship.AddComponent<ShipLogic>();
        shipLogic.particleArkRushPrefab = Child(ship, "ArkRush");
        shipLogic.particleArkRushPrefab.AddComponent<ParticleSystem>();
        shipLogic.heroSpotLight = Child(ship, "Spotlight").AddComponent<Light>();
        shipLogic.heroStandPoint = Child(ship, "hero_standpoint").transform;
        // What zombies attack: the ship's front, passing hits on to the hero.
        shipLogic.shipStimPoint = Child(ship, "StimPoint");
        // The front box is 1 deep around the ship's origin, so its face is at z = -0.5; a zombie
        // with attack range 1 stops at -1.5.
        shipLogic.shipStimPoint.AddComponent<BoxCollider>().size = new Vector3(6f, 2f, 1f);
        DamagableShip front = shipLogic.shipStimPoint.AddComponent<DamagableShip>();
        front.fx_damaged = Resources.Load<GameObject>("Prefabs/Particles/Particle_Ship_Damaged");
        // Damage effects anchor on the stim point itself.
        front.fx_damaged_anchors = new[] { shipLogic.shipStimPoint.transform };

        // The cannon group: rest and retreat anchors beside the cannon, the wheels under its body.
        GameObject cannonGroup = new GameObject("Cannon Group");
        Child(cannonGroup, "OriginalPosition");
        // The retreat anchor sits 2 units behind the rest anchor along z.
        Child(cannonGroup, "BackwardPosition").transform.localPosition = new Vector3(0f, 0f, 2f);
        GameObject cannonObject = Child(cannonGroup, "Cannon");
        Child(cannonObject, "Model").AddComponent<Animator>();
        GameObject body = Child(cannonObject, "Body");
        Child(body, "Barrel");
        Child(body, "LeftWheel");
        Child(body, "RightWheel");
        cannon = cannonObject.AddComponent<CannonLogic>();
        // The shoot point holds the loaded ball, as the tests assert, and also anchors the launch
        // effect.
        cannon.shootPoint = Child(cannonObject, "ShootPoint").transform;
        cannon.launchParticleTransform = cannon.shootPoint;
        cannon.launchParticle = Resources.Load<GameObject>("Prefabs/Particles/Particle_Cannon_Launch");
        cannon.shoot_guide = Child(cannonObject, "Guide");
    }

    /// <summary>
    /// The stage scene: the stage, its actors and a group of one zombie waking in phase 1.
    /// </summary>
    void BuildStage(string name)
    {
        GameObject stageObject = new GameObject(name);
        // The stage root stays inactive until its LevelLogic and data are set at the end, so it
        // wakes complete.
        stageObject.SetActive(false);
        GameObject actors = Child(stageObject, "Actor Group");
        // The wall the ship runs into on its way to the stage.
        Child(stageObject, "Wall").AddComponent<WallLogic>().gameObject.AddComponent<BoxCollider>().isTrigger = true;
        GameObject enemies = Child(actors, "Enemy Group");
        GameObject group = Child(enemies, "Group");
        // The group and its zombie stay inactive while being built, then wake in order: the zombie
        // first, the group after.
        group.SetActive(false);
        group.AddComponent<ZombieWave>();
        ZombiePhaseGroup phaseGroup = group.AddComponent<ZombiePhaseGroup>();
        phaseGroup.placeHolderGroupParam = new ZombiePlaceholder.Param();
        // Copied from the test's field before the group wakes.
        phaseGroup.alertOnStart = alertOnStart;
        GameObject zombie = new GameObject("Farmer");
        zombie.SetActive(false);
        zombie.transform.SetParent(group.transform, false);
        // 5 units ahead of the ship along -z, the distance the alerted zombie walks.
        zombie.transform.position = new Vector3(0f, 0f, -5f);
        Zombie(zombie, "Farmer").SetActive(true);
        group.SetActive(true);

        // A villager in its cage.
        GameObject villager = Child(actors, "Villager");
        villager.SetActive(false);
        villager.layer = LayerMask.NameToLayer("Character");
        // The spot where the risen zombie later appears.
        villager.transform.position = new Vector3(3f, 0f, -4f);
        GameObject body = Child(villager, "Model");
        body.AddComponent<Animator>();
        villager.AddComponent<Rigidbody>();
        villager.AddComponent<CapsuleCollider>();
        villager.AddComponent<EffectableObject>().immunedElementType = new List<ElementType>();
        villager.AddComponent<ElementOwner>();
        villager.AddComponent<StimulatorLogic>();
        DamagablePedestriansLogic damagable = villager.AddComponent<DamagablePedestriansLogic>();
        damagable.doShowDamage = false;
        damagable.enrageThreshold = new float[0];
        HumanLogic human = villager.AddComponent<HumanLogic>();
        human.zombieName = "Villager";
        human.humanSkin = body.AddComponent<SkinnedMeshRenderer>();
        villager.SetActive(true);

        // Needs the battle controller already built; survival levels get a SurvivalStage instead
        // of a plain LevelLogic.
        stage = battle.CurrentLevelMode == LevelMode.survival ? SurvivalStage.Add(stageObject) : stageObject.AddComponent<LevelLogic>();
        stage.stageName = name;
        // A single phase whose low-enemy threshold is 0; the elite data is the same object.
        stage.data = new LevelLogicData { phaseLowEnemyThreshold = new int[] { 0 } };
        stage.elite_data = stage.data;
        stageObject.SetActive(true);
    }

    [Fact]
    public void ALevelStartsItsStageAndKillingItsZombiesWinsWithStarsAndRewards()
    {
        // progress is kept so the stars recorded by the win can be checked.
        LevelPointProgressData progress = EnterBattle();

        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);
        Assert.Equal(1, stage.CurrentPhase);
        GameObject zombie = Assert.Single(stage.alivedZombies);
        Assert.True(cannon.IsActivated);
        // At the start the hero's ball sits on the cannon's shoot point.
        Assert.Same(hero.MyGameObject.GetComponent<HeroLogic>().MyBall, cannon.shootPoint.GetComponentInChildren<PinballGameLogic>());

        // The server's gold balance, which the bank follows, starts empty.
        PlayFab.PlayFabLocalServer.VirtualCurrency["GC"] = 0;
        // The stage's last zombie dies and disappears.
        ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDeath(0, true));
        // 600 frames let the disappearance, the win and the result page run.
        EngineHost.Step(600);

        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
        Assert.Equal(BattleController.State.battleOver, battle.CurrentBattleState);
        Assert.Equal(1, battle.ZombiesKilledAmount);
        // A quick win scores past the last of the thresholds 4000/13000/18000: three stars, each
        // with its reward, and the result page.
        Assert.True(battle.starRatingLogic.totalScore >= 18000);
        Assert.Equal(3, progress.n);
        // Server gold was set to 0, so the bank holds exactly the three stars' rewards: 100 + 200
        // + 300 = 600.
        Assert.Equal(600, player.bank[ItemType.gold]);
        Assert.True(ui.postBattlePanel.winTitle.activeInHierarchy);
    }

    [Fact]
    public void ALevelWhoseFirstTrackedZombieIsGoneIsStillWonWhenItsLastZombieDies()
    {
        EnterBattle();
        // The villager killed rises as a second zombie of the stage, tracked after the farmer.
        HumanLogic villager = stage.GetComponentInChildren<HumanLogic>();
        // A broken cage and a 5-damage hit from the farmer kill the villager; 200 frames let it
        // rise.
        villager.OnCageBroken(null);
        GameObject farmer = stage.alivedZombies[0];
        CalculatedDamageData hit = new CalculatedDamageData(5, Relation.none, false, farmer);
        ExecuteEvents.Execute<IOnAppyDamage>(villager.gameObject, null, (x, y) => x.OnApplyDamage(hit, false));
        EngineHost.Step(200);
        // The risen zombie is tracked second, after the farmer.
        GameObject risen = stage.alivedZombies[1];

        // The farmer is gone without a disappearance: its entry stays, destroyed, before the risen one.
        UnityEngine.Object.Destroy(farmer);
        // Destroy takes effect at the end of the frame, so one step leaves the list holding a
        // destroyed first entry.
        EngineHost.Step(1);
        ExecuteEvents.Execute<IDeath>(risen, null, (x, y) => x.OnDeath(0, true));
        EngineHost.Step(600);

        // The list ends empty and the level is won despite the destroyed first entry.
        Assert.Empty(stage.alivedZombies);
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
    }

    [Fact]
    public void DraggingDownAndReleasingFiresTheBallAndTheReloadButtonCallsItBack()
    {
        EnterBattle();
        PinballGameLogic ball = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        Assert.Same(cannon.shootPoint, ball.transform.parent);

        // A press, then a drag straight down past the full-charge length (150 pixels at a
        // 640-pixel-high screen).
        Vector3 press = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // The press is held for a frame at the screen's centre, then dragged down 0.4 of the
        // height: at 640 pixels that is 256, past the 150 of full charge.
        Input.SetMouse(press, true);
        EngineHost.Step(1);
        Input.SetMouse(press + Vector3.down * Screen.height * 0.4f, true);
        EngineHost.Step(2);
        // While dragging, the battle is in strategy mode with time slowed.
        Assert.True(battle.InStrategyMode);
        Assert.True(Time.timeScale < 1f);
        // Releasing the press fires the ball.
        Input.SetMouse(press + Vector3.down * Screen.height * 0.4f, false);
        EngineHost.Step(1);

        // Full charge straight ahead: the force of one physics step, along -z.
        Assert.Null(ball.transform.parent);
        Assert.False(cannon.HasBall);
        Assert.False(cannon.IsActivated);
        Assert.False(battle.InStrategyMode);
        Vector3 velocity = ball.GetComponent<Rigidbody>().velocity;
        // Full charge gives (forceMultiplier + forceAdder) times one fixed step along -z, with no
        // sideways part since the drag was straight down.
        Assert.Equal(-(cannon.forceMultiplier + cannon.forceAdder) * Time.fixedDeltaTime, velocity.z, 2);
        Assert.Equal(0f, velocity.x, 2);

        // The reload button calls the ball back into the cannon, in slowed strategy mode.
        EngineHost.Step(60);
        // The reload button brings the ball back and re-enters strategy mode at its slow-motion
        // degree.
        ui.battleButtonReload.button.onClick.Invoke();
        EngineHost.Step(60);
        Assert.Same(cannon.shootPoint, ball.transform.parent);
        Assert.True(cannon.IsActivated);
        Assert.True(battle.InStrategyMode);
        Assert.Equal(battle.strategyModeSlowMotionDegree, Time.timeScale);
    }

    [Fact]
    public void EscapePausesTheStageAndASecondPressAfterHalfASecondResumesIt()
    {
        EnterBattle();
        GameObject pauseScreen = ui.GetComponentInChildren<GamePausePanel>().pauseScreen;

        Input.SetKey(KeyCode.Escape, true);
        // Escape pauses: time stops and the pause screen shows.
        EngineHost.Step(2);
        Assert.True(battle.GamePaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(pauseScreen.activeSelf);

        // Pressed again at once: ignored.
        Input.SetKey(KeyCode.Escape, false);
        // A second press one frame later is ignored, so the pause holds.
        EngineHost.Step(1);
        Input.SetKey(KeyCode.Escape, true);
        EngineHost.Step(1);
        Assert.True(battle.GamePaused);

        Input.SetKey(KeyCode.Escape, false);
        // 30 frames pass before the next press, the wait the test's name calls half a second, so
        // this press resumes.
        EngineHost.Step(30);
        Input.SetKey(KeyCode.Escape, true);
        EngineHost.Step(2);
        Assert.False(battle.GamePaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pauseScreen.activeSelf);
    }

    [Fact]
    public void AnAlertedZombieWalksToTheShipAndItsAttackHurtsTheHero()
    {
        // Set before EnterBattle, since BuildStage copies it into the stage's group.
        alertOnStart = true;
        EnterBattle();
        GameObject zombie = Assert.Single(stage.alivedZombies);
        ZombieAnimCallback animation = zombie.GetComponentInChildren<ZombieAnimCallback>();
        // The alerted zombie's melee target is the battle's ship stim point.
        Assert.Same(battle.ShipStim, zombie.GetComponent<BasicCharacterMeleeAttack>().AttackTarget);
        int hp = hero.MyHealth.CurrentHP;

        // Out of reach, a swing hits nothing.
        animation.OnAttackAnimHit();
        Assert.Equal(hp, hero.MyHealth.CurrentHP);

        // It walks up to its attack range (1) from the ship's front (0.5 deep) and stops there.
        EngineHost.Step(300);
        // Start at -5, stop at the front face -0.5 minus range 1 = -1.5, checked to one decimal.
        Assert.Equal(-1.5f, zombie.transform.position.z, 1);
        animation.OnAttackAnimHit();
        // Within range the same swing reaches the hero through the ship's front.
        Assert.True(hero.MyHealth.CurrentHP < hp);
    }

    [Fact]
    public void AVillagerFreedFromItsCageAndKilledRisesAsAZombieOfTheStage()
    {
        EnterBattle();
        HumanLogic villager = stage.GetComponentInChildren<HumanLogic>();
        Vector3 spot = villager.transform.position;
        IHealth health = villager.GetComponent<IHealth>();
        // The caged villager is not activated yet.
        Assert.False(villager.IsActivated);

        villager.OnCageBroken(null);
        // Breaking the cage leaves it at 1 HP, so the 5-damage hit kills it.
        Assert.Equal(1, health.CurrentHP);
        CalculatedDamageData hit = new CalculatedDamageData(5, Relation.none, false, stage.alivedZombies[0]);
        ExecuteEvents.Execute<IOnAppyDamage>(villager.gameObject, null, (x, y) => x.OnApplyDamage(hit, false));
        Assert.True(health.IsDead);
        EngineHost.Step(200);

        // Unity's == reports the destroyed villager as null.
        Assert.True(villager == null);
        Assert.Equal(2, stage.alivedZombies.Count);
        GameObject risen = stage.alivedZombies[1];
        // It rises as a Boy, at the villager's old position.
        Assert.Equal("Boy", risen.GetComponent<ZombieLogic>().CharacterName);
        Assert.Equal(spot, risen.transform.position);
    }

    [Fact]
    public void TheDoubleLootVideoDoublesTheBattlesCoinsGemsAndPotionsOnlyOnline()
    {
        // Only the player is set up; VideoFinished is called directly, with no battle.
        GlobalGameController game = NewPlayer();
        player.collectedCoins = 15;
        player.collectedDiamonds = 2;
        player.tempRewardInBattle["xp_potion_S_1"] = 3;
        CommunicationController communication = Singleton<CommunicationController>.Instance;

        communication.VideoFinished();
        // Online, each amount doubles: 15 to 30 coins, 2 to 4 gems, 3 to 6 potions.
        Assert.Equal(30, player.collectedCoins);
        Assert.Equal(4, player.collectedDiamonds);
        Assert.Equal(6, player.tempRewardInBattle["xp_potion_S_1"]);

        game.offlineMode = true;
        communication.VideoFinished();
        // Offline, a second video leaves the coins at 30.
        Assert.Equal(30, player.collectedCoins);
    }

    [Fact]
    public void QuittingALostBattlePutsItsZombiesAwayKeepsTheResultAndRestoresTime()
    {
        EnterBattle();
        GameObject zombie = stage.alivedZombies[0];
        player.Die();
        // Two frames after the death the battle is lost but not yet quit.
        EngineHost.Step(2);
        int quits = 0;
        Action onQuit = () => quits++;
        // OnBattleQuit is static: the handler counts calls and is removed in finally so it cannot
        // outlive this test.
        BattleController.OnBattleQuit += onQuit;
        try
        {
            // The result page's quit.
            battle.StartCoroutine(battle.QuitBattleCoroutine());
            // 12 frames run the quit coroutine through.
            EngineHost.Step(12);
        }
        finally
        {
            BattleController.OnBattleQuit -= onQuit;
        }

        // The quit event fires once, the zombie is deactivated, the loss stays in the save and
        // time runs at 1 again.
        Assert.Equal(1, quits);
        Assert.False(zombie.activeSelf);
        Assert.Equal(BattleController.Result.lose, player.currentSave.basicData.lastBattleResult);
        Assert.Equal(1f, Time.timeScale);
    }
}

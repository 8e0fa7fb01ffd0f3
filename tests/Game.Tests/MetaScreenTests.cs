/*
 * Holds the shared setup for MetaScreenTests and the helpers both its files use to build scenes.
 * It also tests login rewards, event bonuses, laboratory research, map points, prebattle payment,
 * a real-money purchase and section doors. The constructor and Dispose each reset EngineHost and
 * the local PlayFab server, so every test starts with an empty scene and server. A test seeds
 * server data, calls Boot to step the game to the map, then builds what it needs with Make,
 * Overlay, Map, Point and the other helpers. It then calls into the code and steps frames so
 * updates and server replies run. Make fills a component's public fields by reflection so it
 * arrives as a prefab would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class MetaScreenTests : IDisposable
{
    public MetaScreenTests()
    {
        // Resets before each test. The current directory moves to the test output folder so
        // relative file reads resolve there, and the static current scene is cleared because it
        // outlives the objects.
        EngineHost.Reset();
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        GlobalGameController.currentScene = string.Empty;
        EmptyServer();
    }

    public void Dispose()
    {
        // Resets again after each test, so this test's objects and server state do not reach the
        // next.
        EngineHost.Reset();
        EmptyServer();
    }

    /// <summary>The server as a run starts with it.</summary>
    internal static void EmptyServer()
    {
        PlayFabLocalServer.Reset();
    }

    /// <summary>Boots as the example does (online, the server seeded first) and steps until the map.</summary>
    internal static Player Boot(bool offline = false)
    {
        // A new game controller starts the boot; offline defaults to false.
        GlobalGameController controller = new GameObject("GlobalGameController").AddComponent<GlobalGameController>();
        controller.offlineMode = offline;
        // Steps at most 600 frames, stopping once the controller is initialized and the current
        // scene is "MapCore". If that never happens, the player is returned anyway and the test's
        // asserts will show it.
        for (int i = 0; i < 600 && !(GlobalGameController.initialized && GlobalGameController.currentScene == "MapCore"); i++)
        {
            EngineHost.Step();
        }
        return controller.CurrentPlayer;
    }

    /// <summary>
    /// Makes a component as its prefab would: each of its inspector fields holding an object or a component gets a
    /// child of its own; its lists are empty.
    /// </summary>
    internal static T Make<T>() where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        // The object stays inactive while the component is added and its fields filled. Unity
        // holds back Awake and OnEnable for components on an inactive object, so they first run on
        // activation with everything set.
        go.SetActive(false);
        T component = go.AddComponent<T>();
        // Only public instance fields are filled; properties and non-public fields are left as
        // they are.
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // A field the component has already set is kept.
            if (field.GetValue(component) != null)
            {
                continue;
            }
            Type type = field.FieldType;
            if (type.IsArray)
            {
                // Arrays get an empty array of their element type.
                field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
            }
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // Only GameObject fields and component fields of a concrete type reach here, since
                // AddComponent cannot make an abstract type. Other fields stay null.
                GameObject child = new GameObject(field.Name);
                child.transform.SetParent(go.transform);
                // The child is named after the field. A GameObject field takes the child itself,
                // and a Transform field takes the child's own transform, since a second Transform
                // cannot be added. Any other field gets a new component of its type, so a field
                // "label" of type Text gets a child "label" holding a Text.
                field.SetValue(component, type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : (object)child.AddComponent(type));
            }
        }
        go.SetActive(true);
        return component;
    }

    internal static void Overlay()
    {
        // Seven element colours, all default.
        new GameObject("colors").AddComponent<UI_Global_PriceColorImage>().elementColors = new Color[7];
        new GameObject("panels").AddComponent<UI_PanelController>();
        new GameObject("audio").AddComponent<AudioDictionary>();
    }

    internal static UILog Log()
    {
        UILog log = Make<UILog>();
        // The confirm button gets a label child with text of its own.
        new GameObject("label").AddComponent<TextMeshProUGUI>().transform.SetParent(log.confirm_button.transform);
        // Registers the log as the global canvas's uiLog.
        Singleton<UIGlobalCanvas>.Instance.uiLog = log;
        return log;
    }

    /// <summary>The map scene's canvas with its ark panel and laboratory, and the model viewer.</summary>
    internal static MapCanvas Map()
    {
        // The map manager comes with a model handler and a fresh Map as its current map, which the
        // tests reach through it.
        MapManager manager = new GameObject("map manager").AddComponent<MapManager>();
        manager.modelHandler = new GameObject("models").AddComponent<ModelHandler>();
        manager.currentMap = new GameObject("world").AddComponent<Map>();
        MapCanvas map = new GameObject("map").AddComponent<MapCanvas>();
        // The canvas gets its ark panel with two notice dots, plus the laboratory panel, top panel
        // and tooltip controller.
        map.UIArkPanel = new GameObject("ark").AddComponent<UI_ArkPanel>();
        map.UIArkPanel.eventDot = Make<UI_NoticeDot>();
        map.UIArkPanel.laboratoryDot = Make<UI_NoticeDot>();
        map.LaboratoryPanel = Make<UI_LaboratoryPanel>();
        map.TopPanel = new GameObject("top panel");
        map.TooltipController = Make<UI_TooltipController>();
        return map;
    }

    [Fact]
    public void LoginRewardsListTheBestScoresTierAndTodaysTileIsClaimedOnce()
    {
        // Two tiers: one at the default threshold and one at 500. With the best survival score set
        // to 800 below, the 500 tier is the one listed, so its two rewards, 100 gold and 5 gems,
        // become the two tiles.
        LoginRewardBundle bundle = new LoginRewardBundle { list = new[] { new LoginRewardBundle.Tier(), new LoginRewardBundle.Tier { threshold = 500 } } };
        bundle.list[0].loginRewardList.rewardList.Add(new Reward(ItemType.gems, 1));
        bundle.list[1].loginRewardList.rewardList.Add(new Reward(ItemType.gold, 100));
        bundle.list[1].loginRewardList.rewardList.Add(new Reward(ItemType.gems, 5));
        // The bundle goes into title data before Boot, so it is on the server when the boot reads
        // it.
        PlayFabLocalServer.TitleData[PlayFabManager.titleKey_loginRewards] = JsonUtility.ToJson(bundle);
        Player player = Boot();
        Overlay();
        PlayerSave.BasicData basic = player.currentSave.basicData;
        // With loginDays at 1 the first tile is today's, and only it can be claimed.
        basic.showLoginRewardPanel = true;
        basic.loginDays = 1;
        player.currentSave.mapData.farthestLevelPointId = 3;
        Singleton<Statistics>.Instance.setValue(Statistics.trackedStatistic.S_Highest_Survival_Score, 800);
        UI_LoginRewardPanel panel = Make<UI_LoginRewardPanel>();
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().LoginRewardPanel = panel;
        UI_LoginReward tile = Make<UI_LoginReward>();
        panel.itemPrefab = tile.gameObject;
        // Gold before the claim, so the test can check that 100 was added.
        int gold = player.bank[ItemType.gold];

        panel.showPanel();
        EngineHost.Step(2);

        UI_LoginReward[] tiles = panel.contentPanel.GetComponentsInChildren<UI_LoginReward>();
        Assert.Equal(2, tiles.Length);
        Assert.True(tiles[0].claimButton.interactable);
        Assert.False(tiles[1].claimButton.interactable);
        tiles[0].claim();
        // 180 frames let the reward and the save upload go through, after which the server's
        // "basic" data holds loginDays 2.
        EngineHost.Step(180);
        Assert.Equal(gold + 100, player.bank[ItemType.gold]);
        Assert.Equal(2, basic.loginDays);
        Assert.False(basic.showLoginRewardPanel);
        Assert.Contains("\"loginDays\":2", PlayFabLocalServer.UserData["basic"].Value);
    }

    [Fact]
    public void EventAttributeBonusRaisesEachAttributeOnce()
    {
        Activity_AttributeBonus bonus = new Activity_AttributeBonus();
        // A 0.2 health bonus turns a health of H into 1.2 × H, compared to three decimals. Attack
        // has no bonus and keeps its value.
        bonus.bonuses.Add(new Activity_AttributeBonus.Activity_AttrValue(CharacterAttributeName.Health, 0.2f));
        EventActivity ea = new EventActivity { eventID = "strong" };
        ea.activities.Add(bonus);
        Singleton<ActivityPool>.Instance.activities = new List<EventActivity> { ea };
        // Marked initialized so the pool keeps this list.
        Singleton<ActivityPool>.Instance.initialized = true;
        Hero hero = new Hero("Knight");
        hero.LoadData(new HeroData { id = 1, name = "Knight", BaseHighLvlHealth = 100, BaseHighLvlAttack = 50 });
        float health = hero.GetAttribute(CharacterAttributeName.Health).CurrentValue, attack = hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue;

        EventActivity.applyCharacterAttributeBonuses(hero);

        Assert.Equal(health * 1.2f, hero.GetAttribute(CharacterAttributeName.Health).CurrentValue, 3);
        Assert.Equal(attack, hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue, 3);
    }

    /// <summary>The laboratory with its crate card (8 crates broken) pressed: the crate's research panel.</summary>
    internal static UI_PropCardPanel OpenCrateResearch(Player player)
    {
        Overlay();
        Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        overlay.PropCardPanel = Make<UI_PropCardPanel>();
        // Eight crates broken on the save's crate research entry.
        player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_crate).rAmount = 8;
        UI_PropCardButton card = Make<UI_PropCardButton>();
        card.transform.SetParent(new GameObject("prop cards").transform);
        card.isPropButton = true;
        // The card is initialised with the crate's research data and pressed, which opens the
        // research panel the overlay holds.
        card.init(Singleton<ResearchPool>.Instance.getData(researchType.prop_crate));
        card.onPressed();
        return overlay.PropCardPanel;
    }

    [Fact]
    public void PropResearchPaysGoldOnTheServerRaisesTheCardAndUploadsIt()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 2000;
        Player player = Boot();
        researchMetaData crate = player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_crate);

        UI_PropCardPanel panel = OpenCrateResearch(player);
        // The upgrade costs 1000, so 2000 − 1000 = 1000 is left on the server and in the bank
        // after the research.
        Assert.Equal("1000", panel.researchCostText.text);
        panel.research();
        EngineHost.Step(180);

        Assert.Equal(1000, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.Equal(1000, player.bank[ItemType.gold]);
        Assert.Equal(1, crate.cardLevel);
        // Afterwards the card is at level 1, the crate count reads 10 and the uploaded "upgrades"
        // data holds the new level.
        Assert.Equal(10, crate.rAmount);
        Assert.Contains("\"cardLevel\":1", PlayFabLocalServer.UserData["upgrades"].Value);
    }

    [Fact]
    public void PropCardWithTheGoldForItsUpgradeShowsThePriceAndTheEnabledResearchButton()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 2000;
        Player player = Boot();

        UI_PropCardPanel panel = OpenCrateResearch(player);

        Assert.True(panel.researchCostObject.activeSelf);
        Assert.True(panel.researchButtonEnabled.activeSelf);
        Assert.False(panel.researchButtonDisabled.activeSelf);
    }

    // Boy's tier 1 card, known to the player, listed on the laboratory's zombie card page.
    static UI_ZombieCardButton BoyCardInTheLaboratory(Player player, ZombieCardMetaData boy, out UI_CanvasOverlay overlay)
    {
        Overlay();
        MapCanvas map = Map();
        overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        overlay.ZombieCardPanel = Make<UI_ZombieCardPanel>();
        // The zombie card panel lists its buttons under the laboratory's zombie card page.
        overlay.ZombieCardPanel.ZombieCardButtonParent = map.LaboratoryPanel.zombieCardPanel;
        // The caller's card object is added to the known zombies, so the test can read the
        // research's changes on it.
        player.currentSave.zombieData.knownZombies.Add(boy);
        UI_ZombieCardButton card = Make<UI_ZombieCardButton>();
        card.transform.SetParent(overlay.ZombieCardPanel.ZombieCardButtonParent);
        // Initialised with Boy's base data at tier 1.
        card.init(Singleton<ZombiePool>.Instance.GetZombie("Boy").BaseData, 1);
        return card;
    }

    [Fact]
    public void ZombieCardWithEnoughKillsIsResearchedFreeWithoutAServerCall()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 0;
        Player player = Boot();
        // 12 kills is above the 10 the first level takes, so the research is free and the kills
        // are not spent.
        ZombieCardMetaData boy = new ZombieCardMetaData("Boy", 1, false) { zombieKills = 12 };
        UI_ZombieCardButton card = BoyCardInTheLaboratory(player, boy, out UI_CanvasOverlay overlay);

        card.onPressed();
        Assert.True(overlay.ZombieCardPanel.researchButtonEnabled.activeSelf);
        overlay.ZombieCardPanel.research();
        // 180 frames let the save upload, after which "zombie" data is on the server while gold
        // stays at 0.
        EngineHost.Step(180);

        Assert.Equal(1, boy.cardLevel);
        Assert.Equal(12, boy.zombieKills);
        Assert.Equal("1", card.levelText.text);
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.True(PlayFabLocalServer.UserData.ContainsKey("zombie"));
    }

    [Fact]
    public void ZombieCardMissingKillsShowsThePriceAndTheEnabledResearchButtonToAPlayerWithTheGold()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 100;
        Player player = Boot();
        // Boy's first card level takes 10 kills at 5 gold for each one missing.
        UI_ZombieCardButton card = BoyCardInTheLaboratory(player, new ZombieCardMetaData("Boy", 1, false) { zombieKills = 4 }, out UI_CanvasOverlay overlay);

        card.onPressed();

        // 10 − 4 = 6 missing kills at 5 gold each gives 30, within the player's 100 gold.
        Assert.Equal("30", overlay.ZombieCardPanel.researchCostText.text);
        Assert.True(overlay.ZombieCardPanel.researchCostObject.activeSelf);
        Assert.True(overlay.ZombieCardPanel.researchButtonEnabled.activeSelf);
        Assert.False(overlay.ZombieCardPanel.researchButtonDisabled.activeSelf);
    }

    [Fact]
    public void ZombieCardOfALaterTierLowersTheZombiesHealthWhenAnEarlierTierIsOnlyMet()
    {
        Player player = Boot();
        // Male's cards take 0.01/0.02/0.03 off its health per level at tier 1, 0.02/0.04/0.06 at tier 2.
        player.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData("Male", 1, false));
        // The tier 1 card is known at level 0 and the tier 2 card is at level 1.
        player.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData("Male", 2, false) { cardLevel = 1 });
        // The battle as the scene holds it, for a level without extra zombie strength.
        BattleController battle = new GameObject("BattleController").AddComponent<BattleController>();
        // The four global modifiers are private, so reflection sets each one to a linear
        // multiplication by 1, which leaves the zombie's stats as they are.
        foreach (string mod in new[] { "globalZombieHpMod", "globalZombieAttackMod", "globalZombieElemAttackMod", "globalZombieMovespeedMod" })
            typeof(BattleController).GetField(mod, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, new AttributeModifier(1f, AttributeModifierAlgorithmType.LinearMultiplication));

        GameObject male = ZombiePrefab.Spawn(Singleton<ZombiePool>.Instance.GetZombie("Male").BaseData, out _);
        // Calls SetActive(true) on each IActive component of the spawned zombie.
        UnityEngine.EventSystems.ExecuteEvents.Execute<IActive>(male, null, (x, y) => x.SetActive(true));

        // 150 health, 0.02 off for the tier 2 card at level 1.
        Assert.Equal(147, male.GetComponent<IHealth>().MaxHP);
    }

    internal static LevelPoint Point(Map map, int id)
    {
        // The point is built inactive: first level data with star rating parameters, then a scene
        // child with no stars, then the LevelPoint with its id. This way the id is set before the
        // object is switched on.
        GameObject go = new GameObject("level " + id);
        go.SetActive(false);
        go.transform.SetParent(map.transform);
        go.AddComponent<DynamicLevelGenerater>().data = new DynamicLevelGenerationData { starRatingParameters = new StarRatingDynamicParameters() };
        GameObject scene = new GameObject("scene");
        scene.transform.SetParent(go.transform);
        scene.AddComponent<LevelPointScene>().stars = new GameObject[0];
        LevelPoint point = go.AddComponent<LevelPoint>();
        point.id = id;
        go.SetActive(true);
        return point;
    }

    [Fact]
    public void MapPointsReadTheSaveAndOnlyAnUnlockedPointEntersItsBattle()
    {
        Player player = Boot();
        // Level 1 is locked and level 2 just unlocked in the save. One step later, the map's
        // interestedLevels lists only level 2.
        player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.locked).st = LevelStatus.locked;
        player.currentSave.mapData.GetOrAddLevelProgressData(2, LevelStatus.justUnlocked).st = LevelStatus.justUnlocked;
        Map map = new GameObject("map").AddComponent<Map>();
        LevelPoint locked = Point(map, 1), unlocked = Point(map, 2);
        EngineHost.Step();
        Assert.Equal(new[] { unlocked }, map.interestedLevels);

        // Selecting a point sets the save's first-tap tutorial flag.
        unlocked.Select(true);
        Assert.True(player.currentSave.tutorialData.hasTappedFirstMapItem);
        // Entering the locked point keeps the scene on "MapCore". The unlocked point then enters
        // "BattleScene", hands its own progress data to the controller and turns from justUnlocked
        // to unFinished.
        locked.EnterBattle();
        EngineHost.Step(3);
        Assert.Equal("MapCore", GlobalGameController.currentScene);
        unlocked.EnterBattle();
        EngineHost.Step(3);

        Assert.Equal("BattleScene", GlobalGameController.currentScene);
        Assert.Same(unlocked.LevelProgressData, Singleton<GlobalGameController>.Instance.currentLevelPointData);
        Assert.Equal(LevelStatus.unFinished, unlocked.LevelProgressData.st);
    }

    /// <summary>The overlay's prebattle panel, and an unlocked level 1 for 2 vitality.</summary>
    internal static LevelPoint PrebattleLevel(Player player, UI_CanvasOverlay overlay)
    {
        overlay.helpBadgeWindowPanel = Make<UI_HelpBadgeWindowPanel>();
        UI_PrebattlePanelScript prebattle = overlay.PrebattlePanelScript = Make<UI_PrebattlePanelScript>();
        prebattle.imageTemplate = Make<UI_LootTemplate>().gameObject;
        prebattle.BattleDeckPanel.AddComponent<HorizontalLayoutGroup>();
        prebattle.BattleDeckPrefab = Make<UI_Ark_HeroButton>().gameObject;
        // A deck of three heroes for adventure mode.
        prebattle.adventureModeBattleDeckSize = 3;
        // Level 1 is saved as unFinished.
        player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.unFinished).st = LevelStatus.unFinished;
        Map map = new GameObject("map").AddComponent<Map>();
        LevelPoint point = Point(map, 1);
        // Each entry costs 2 vitality.
        point.DynamicLevelData.vitalityCost = 2;
        // A reward list for each star and no hero limit, as a level's data holds.
        point.DynamicLevelData.starRatingParameters.Init();
        point.DynamicLevelData.validHeros = new List<int>();
        return point;
    }

    [Fact]
    public void PrebattleFightPaysTheLevelsVitalityAndEntersTheBattleWithTheDeck()
    {
        // 5 vitality on the server; the fight takes the level's 2, leaving 3.
        PlayFabLocalServer.VirtualCurrency["VT"] = 5;
        Player player = Boot();
        Overlay();
        MapCanvas canvas = Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        LevelPoint point = PrebattleLevel(player, overlay);
        EngineHost.Step();

        // Showing the panel for the point fills in its entry cost of 2.
        canvas.ShowInformationPanel(point);
        Assert.Equal("2", overlay.PrebattlePanelScript.entryNumber.text);
        // The level played before.
        Singleton<GlobalGameController>.Instance.currentLevelPointData = new LevelPointProgressData(3, LevelStatus.hasFinished);
        // Console output is captured during the start so the log line can be checked, then put
        // back.
        TextWriter output = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        canvas.StartBattle();
        EngineHost.Step(60);
        Console.SetOut(output);

        Assert.Contains("levelStart: level 1", log.ToString());
        Assert.Equal("BattleScene", GlobalGameController.currentScene);
        Assert.Equal(3, PlayFabLocalServer.VirtualCurrency["VT"]);
        // The deck's first hero is 10001.
        Assert.Equal(10001, player.heroSequence.heros[0].ID);
    }

    [Fact]
    public void PrebattleEntryPaidWhileTheGemsAreRefusedOffersARetryThatEntersTheBattle()
    {
        PlayFabLocalServer.VirtualCurrency["VT"] = 5;
        PlayFabLocalServer.VirtualCurrency["GM"] = 0;
        Player player = Boot();
        Overlay();
        UILog log = Log();
        // A player past the first level point pays the entry and the gems of the chosen items.
        player.currentSave.mapData.farthestLevelPointId = 1;
        PinballUtility utility = new GameObject("utility").AddComponent<PinballUtility>();
        utility.slowMotion = utility.gameObject.AddComponent<SlowMotion>();
        // The battle, past its first phase.
        BattleController battle = new GameObject("battle").AddComponent<BattleController>();
        LevelLogic stage = new GameObject("stage").AddComponent<LevelLogic>();
        // The private stages field gets one stage, which is set to phase 1 just below.
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, new List<LevelLogic> { stage });
        stage.CurrentPhase = 1;
        CommunicationController communication = Singleton<CommunicationController>.Instance;

        // As the prebattle panel's fight and the battle's start send them.
        communication.InitPre();
        // The entry takes 2 vitality, 5 gems and 0 gold; with 0 gems on the server, the gem
        // payment is refused.
        communication.SubtractVCPrebattle("VT", 2);
        communication.SubtractVCPrebattle("GM", 5);
        communication.SubtractVCPrebattle("GC", 0);
        communication.SaveDataPrebattle();
        // The upload waits out the throttle after the boot's.
        EngineHost.Step(180);

        // The refusal shows the log and keeps the controller in its prebattle stage.
        Assert.True(log.isShowing);
        Assert.Equal(jp.valtalin.minihero.ControllerStage.prebattle, communication.currentControllerStage);
        // The server gets 5 gems before the retry is confirmed.
        PlayFabLocalServer.VirtualCurrency["GM"] = 5;
        log.confirm_button.OnPointerClick(null);
        EngineHost.Step(5);

        // Only the refused gems went again: the entry was paid once.
        Assert.Equal(jp.valtalin.minihero.ControllerStage.none, communication.currentControllerStage);
        // 5 − 2 = 3 vitality, and the retried 5 gems take the refilled 5 back to 0.
        Assert.Equal(3, PlayFabLocalServer.VirtualCurrency["VT"]);
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.False(log.isShowing);
    }

    [Fact]
    public void PaidGemPackIsConfirmedAndItsGemsListedOnTheRewardPanel()
    {
        // The catalog holds only gem_pack, tagged OnlyOneVC and bundling 100 gems. 0.99 is the
        // price the purchasing layer reports for it.
        PlayFabLocalServer.Catalog = new List<CatalogItem> { new CatalogItem { ItemId = "gem_pack", Tags = new List<string> { "OnlyOneVC" }, Bundle = new CatalogItemBundleInfo { BundledVirtualCurrencies = new Dictionary<string, uint> { { "GM", 100 } } } } };
        UnityEngine.Purchasing.UnityPurchasing.Prices["gem_pack"] = 0.99m;
        Player player = Boot();
        Overlay();
        Map().TopPanelToggler = Make<UI_TopPanelToggler>();
        UI_RewardPanel rewards = Make<UI_RewardPanel>();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        UI_PurchaseDescriptionPanel panel = overlay.PurchaseDescriptionPanel = Make<UI_PurchaseDescriptionPanel>();
        panel.purchaseButton.image = panel.purchaseButton.gameObject.AddComponent<Image>();
        Purchaser purchaser = Singleton<Purchaser>.Instance;
        purchaser.addProduct("gem_pack", UnityEngine.Purchasing.ProductType.Consumable);
        purchaser.InitPurchaser(ok => { });
        // Loads gem_pack into the purchase panel with the catalog version and the title "Gems".
        panel.setItem("gem_pack", "RM", 99, PlayFabManager.catalogVersion, null, null, "Gems", "", 100, null, 99, true);

        // Payments are accepted only for this one click and switched off in finally, so a throw
        // cannot leave them on for later tests.
        UnityEngine.Purchasing.UnityPurchasing.PaymentsAccepted = true;
        try
        {
            panel.onClickPurchase();
        }
        finally
        {
            UnityEngine.Purchasing.UnityPurchasing.PaymentsAccepted = false;
        }
        // 40 frames let the purchase be confirmed and the reward panel open with one entry of 100.
        EngineHost.Step(40);

        UI_RewardPanel.IconName gems = Assert.Single(rewards.rewardList);
        Assert.Equal(100, gems.amount);
        Assert.True(rewards.foreground.activeSelf);
        // Starting the purchaser again must not deliver the purchase a second time. The callback
        // is hooked only around that start, and its flag must stay false.
        bool deliveredAgain = false;
        Action<string> onBought = id => deliveredAgain = true;
        Purchaser.onPurchaserCallback += onBought;
        purchaser.InitPurchaser(ok => { });
        Purchaser.onPurchaserCallback -= onBought;
        Assert.False(deliveredAgain);
    }

    [Fact]
    public void SectionDoorOffersItsUnlockOnlyWithEnoughStarsAndThenOpensTheSection()
    {
        Player player = Boot();
        // Level 10 is finished with n of 2, below the door's threshold of 3, and level 11 behind
        // the door is locked.
        LevelPointProgressData previous = player.currentSave.mapData.GetOrAddLevelProgressData(10, LevelStatus.hasFinished);
        previous.st = LevelStatus.hasFinished;
        previous.n = 2;
        player.currentSave.mapData.GetOrAddLevelProgressData(11, LevelStatus.locked).st = LevelStatus.locked;
        UI_SectionUnlockLogic unlockPanel = Make<UI_SectionUnlockLogic>();
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().SectionUnlockLogic = unlockPanel;
        MapManager manager = new GameObject("map manager").AddComponent<MapManager>();
        Map map = manager.currentMap = new GameObject("map").AddComponent<Map>();
        LevelPoint behind = Point(map, 11);
        // The collider on the hidden point's scene, which is switched off while the door is
        // closed.
        BoxCollider collider = behind.GetComponentInChildren<LevelPointScene>().gameObject.AddComponent<BoxCollider>();
        SectionDoor door = new GameObject("door").AddComponent<SectionDoor>();
        door.doorID = 1;
        door.lockedLevelId = 11;
        door.previousLevelID = 10;
        door.normaltarsCountThreshold = 3;
        door.eliteStarCountThreshold = 0;
        door.dimishParticle = new GameObject("particles").AddComponent<ParticleSystem>();
        // Three frames let the door and the point start, after which the point behind the closed
        // door cannot be tapped.
        EngineHost.Step(3);
        Assert.False(collider.enabled);

        // SendMessage calls the door's OnMouseUpAsButton as a click would. With n at 2 the unlock
        // button stays hidden, and at 3 it shows.
        door.gameObject.SendMessage("OnMouseUpAsButton");
        Assert.False(unlockPanel.unlockButton.gameObject.activeSelf);
        previous.n = 3;
        door.gameObject.SendMessage("OnMouseUpAsButton");
        Assert.True(unlockPanel.unlockButton.gameObject.activeSelf);
        // Unlocking records door 1 in the save, enables the point's collider and hides the door.
        unlockPanel.unlockButton.onClick.Invoke();

        Assert.Equal(1, player.currentSave.mapData.unlockedDoorID);
        Assert.True(collider.enabled);
        Assert.False(door.gameObject.activeSelf);
    }
}

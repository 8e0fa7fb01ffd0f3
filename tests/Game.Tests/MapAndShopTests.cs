/*
 * Drives the map scene and the shops in the test host. Each test boots, builds the objects the
 * code under test reads, then presses or taps through it. It steps EngineHost so frame updates and
 * server replies run, then checks the UI and the totals on PlayFabLocalServer and in the player's
 * bank. The helpers MapScene, TutorialGachaShop and ListedBundle read singletons and the current
 * player that the boot creates, so they run after Boot. Currency is seeded on the server before
 * Boot, and the tests expect the bank to start from those amounts. Shops and arks are built
 * inactive and switched on once wired, so their start-up code sees the fields set.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The map's taps and chats and the shops, on the map scene's objects as MetaScreenTests makes them.
/// </summary>
public partial class MetaScreenTests
{
    /// <summary>
    /// The map scene: the map with level points 1 (unlocked) and 2 (locked) and its survival and weekly points, the
    /// camera looking down on it, the map's canvas and the prebattle panel.
    /// </summary>
    static Camera MapScene(out LevelPoint unlocked, out LevelPoint locked, out UI_PrebattlePanelScript prebattle)
    {
        // Setting st after GetOrAddLevelProgressData makes level 1 unfinished even when the save
        // already holds an entry for it with another status.
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.unFinished).st = LevelStatus.unFinished;
        Overlay();
        new GameObject("pinball utility").AddComponent<PinballUtility>();
        MapCanvas canvas = Map();
        canvas.ArkPanel = new GameObject("ark panel");
        canvas.tutorialPanel = new GameObject("tutorial panel");
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        overlay.helpBadgeWindowPanel = Make<UI_HelpBadgeWindowPanel>();
        prebattle = overlay.PrebattlePanelScript = Make<UI_PrebattlePanelScript>();
        prebattle.imageTemplate = Make<UI_LootTemplate>().gameObject;
        prebattle.BattleDeckPanel.AddComponent<HorizontalLayoutGroup>();
        prebattle.BattleDeckPrefab = Make<UI_Ark_HeroButton>().gameObject;
        // Both halves start hidden, so the tap tests can read foreground.activeSelf as whether a
        // tap opened the panel.
        prebattle.background.SetActive(false);
        prebattle.foreground.SetActive(false);
        Map map = SingleInstance<MapManager>.Instance.currentMap;
        unlocked = Point(map, 1);
        locked = Point(map, 2);
        // The camera sits at (0, 20, 100) looking straight down, so the two points 20 units below
        // it land on separate screen spots. Level 2 at x 3 is right of centre and level 1 at x −3
        // is left of it.
        locked.transform.position = new Vector3(3, 0, 100);
        unlocked.transform.position = new Vector3(-3, 0, 100);
        // Fills the map's survival and weekly point fields with points of their own, ids 900 and
        // 901, apart from the two level points under test.
        map.survivalStartLevelPoint = Point(map, 900);
        map.weeklyLevelPoint = Point(map, 901);
        foreach (LevelPoint point in new[] { unlocked, locked })
        {
            // Unity's mouse events and raycasts only hit objects with a collider, so each tappable
            // point's scene gets one.
            point.LevelPointScene.gameObject.AddComponent<BoxCollider>();
            // The same level data PrebattleLevel sets up: star rating parameters initialised and
            // an empty hero list.
            point.DynamicLevelData.starRatingParameters.Init();
            point.DynamicLevelData.validHeros = new List<int>();
        }
        // The MainCamera tag lets Camera.main find this camera.
        GameObject eye = new GameObject("map camera") { tag = "MainCamera" };
        eye.transform.position = new Vector3(0, 20, 100);
        eye.transform.rotation = Quaternion.Euler(90, 0, 0);
        Camera camera = eye.AddComponent<Camera>();
        eye.AddComponent<Rigidbody>();
        MapCamera mapCamera = canvas.mapCamera = eye.AddComponent<MapCamera>();
        mapCamera.pointerPrefab = new GameObject("pointer");
        // Two steps let the new components' start-up and first updates run before a test taps.
        EngineHost.Step(2);
        return camera;
    }

    /// <summary>
    /// A full tap: the point's world position is turned into screen coordinates through the map
    /// camera, and the mouse is held there for one frame and then released. Sixty more frames let
    /// the map and its panels react.
    /// </summary>
    static void Tap(Camera camera, LevelPoint point)
    {
        Vector3 screen = camera.WorldToScreenPoint(point.transform.position);
        Input.SetMouse(screen, true);
        EngineHost.Step();
        Input.SetMouse(screen, false);
        EngineHost.Step(60);
    }

    [Fact]
    public void TapOnAnUnlockedLevelOpensItsPrebattlePanelAndOnALockedOneNothing()
    {
        Boot();
        Camera camera = MapScene(out LevelPoint unlocked, out LevelPoint locked, out UI_PrebattlePanelScript prebattle);

        // Tapping the locked point must leave the panel hidden.
        Tap(camera, locked);
        Assert.False(prebattle.foreground.activeSelf);
        Tap(camera, unlocked);

        Assert.True(prebattle.foreground.activeSelf);
        Assert.Same(unlocked, prebattle.curLevelPoint);
        // The panel was opened for the tapped point, whose id is 1.
        Assert.Equal("Level 1", prebattle.LevelName.text);
    }

    [Fact]
    public void FirstChatAfterABootShowsWithItsSpeaker()
    {
        // Level 1 is set as the farthest point before the scene is built, and the test expects the
        // first tap to bring up the mentor's chat.
        Boot().currentSave.mapData.farthestLevelPointId = 1;
        Camera camera = MapScene(out LevelPoint reached, out LevelPoint locked, out UI_PrebattlePanelScript prebattle);
        // The global canvas and the mentor each get a RectTransform, the transform UI elements are
        // placed with.
        Singleton<UIGlobalCanvas>.Instance.gameObject.AddComponent<RectTransform>();
        UIMentor mentor = Singleton<UIGlobalCanvas>.Instance.uiMentor = Make<UIMentor>();
        mentor.gameObject.AddComponent<RectTransform>();

        Tap(camera, reached);
        // 120 more frames give the chat time to show.
        EngineHost.Step(120);

        Assert.Equal("Tap a level on the map to start it.", mentor.rightText.text);
        Assert.Same(mentor.mentorAvatar, mentor.rightAvatar.sprite);
        // The tap that brought up the chat leaves no level point selected on the map canvas.
        Assert.Null(SingleInstance<MapCanvas>.Instance.CurrentLevelPoint);
    }

    /// <summary>
    /// One tutorial draw: the gacha type it belongs to, whether it is free, and the single skill it
    /// grants, at level 1.
    /// </summary>
    static TutorialGachaBall Ball(string type, bool free, string skill)
    {
        return new TutorialGachaBall { gachaType = type, isFree = free, fakeSkill = new List<GatchaResult.SkillInfo> { new GatchaResult.SkillInfo { id = skill, level = 1 } } };
    }

    /// <summary>
    /// The map's gacha shop with a normal and a precious ball button, the tutorial draws of a new player (four normal
    /// ones, the fourth paid, then a precious one) and the purchase panel the buttons open.
    /// </summary>
    static UI_PurchaseDescriptionPanel TutorialGachaShop(out List<TutorialGachaBall> balls, out UI_Shop_GachaButton normal, out UI_Shop_GachaButton precious)
    {
        Overlay();
        MapCanvas map = Map();
        map.TopPanelToggler = Make<UI_TopPanelToggler>();
        GameObject shop = new GameObject("gacha shop");
        // The shop stays inactive until its buttons and draw list are in place and is switched on
        // after them, so its start-up code sees them.
        shop.SetActive(false);
        normal = Make<UI_Shop_GachaButton>();
        normal.GachaType = "normal";
        normal.transform.SetParent(shop.transform);
        precious = Make<UI_Shop_GachaButton>();
        precious.GachaType = "precious";
        precious.transform.SetParent(shop.transform);
        map.GatchaShop = shop.AddComponent<GatchaShop>();
        // Presses take the draws from this list in turn: three free normal ones, a paid normal one
        // and a free precious one.
        balls = map.GatchaShop.tutorialGachaBallList = new List<TutorialGachaBall> { Ball("normal", true, "BallModifier_Ignite"), Ball("normal", true, "UltimateSkill_Meteor"), Ball("normal", true, "BallModifier_Rehit"), Ball("normal", false, "UltimateSkill_Dance"), Ball("precious", true, "UltimateSkill_IceWall") };
        shop.SetActive(true);
        // The reward panel a draw opens, with its opening animation.
        Make<UI_GachaRewardPanel>().gachaAnimation = Make<UI_OpenGachaAnimation>();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        UI_PurchaseDescriptionPanel panel = overlay.PurchaseDescriptionPanel = Make<UI_PurchaseDescriptionPanel>();
        // Make fills only public fields, and a Button's image is not one, so each purchase button
        // gets its Image here.
        panel.purchaseButton.image = panel.purchaseButton.gameObject.AddComponent<Image>();
        panel.purchase10Button.image = panel.purchase10Button.gameObject.AddComponent<Image>();
        overlay.bundlePromotionPanel = Make<UI_BundlePromotionPanel>();
        overlay.QuickbuyPanel = Make<UI_QuickbuyPanel>();
        EngineHost.Step();
        return panel;
    }

    [Fact]
    public void NewPlayersFirstGachaPressesGiveTheTutorialDrawsInOrder()
    {
        // 1500 gold on the server: the three free draws leave it, and the paid fourth takes 1000
        // of it.
        PlayFabLocalServer.VirtualCurrency["GC"] = 1500;
        Player player = Boot();
        UI_PurchaseDescriptionPanel panel = TutorialGachaShop(out List<TutorialGachaBall> balls, out UI_Shop_GachaButton normal, out _);

        // Each round presses the normal ball and confirms in the panel. Draws 0 to 2 are free and
        // keep the bank at 1500, while draw 3 costs 1000 and leaves 500. Each draw grants its
        // listed skill at level 1.
        for (int draw = 0; draw < 4; draw++)
        {
            normal.OnPress();
            panel.onClickPurchase();
            EngineHost.Step(2);
            Assert.Equal(1, player.GetSkillLevel(balls[draw].fakeSkill[0].id));
            Assert.Equal(draw < 3 ? 1500 : 500, player.bank[ItemType.gold]);
        }
        // The server's total agrees with the bank's.
        Assert.Equal(500, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.True(player.currentSave.tutorialData.fakeGatcha5);
    }

    [Fact]
    public void AfterTheFiveTutorialDrawsEachBallShowsItsPriceAndThePressPaysIt()
    {
        // 1000 gold pays exactly the fourth, paid tutorial draw, so gold is at 0 once the normal
        // ball shows its price. 100 gems pay one precious draw.
        PlayFabLocalServer.VirtualCurrency["GC"] = 1000;
        PlayFabLocalServer.VirtualCurrency["GM"] = 100;
        Player player = Boot();
        UI_PurchaseDescriptionPanel panel = TutorialGachaShop(out _, out UI_Shop_GachaButton normal, out UI_Shop_GachaButton precious);
        foreach (UI_Shop_GachaButton ball in new[] { normal, normal, normal, normal, precious })
        {
            ball.OnPress();
            panel.onClickPurchase();
            EngineHost.Step(2);
        }

        // Past the tutorial, the normal ball shows 1000 and the precious ball 100.
        Assert.Equal(new[] { "1000", "100" }, new[] { normal.itemPrice.text, precious.itemPrice.text });
        precious.OnPress();
        panel.onClickPurchase();
        EngineHost.Step(2);

        // 100 − 100 = 0 gems, on the server and in the bank alike.
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(0, player.bank[ItemType.gems]);
    }

    [Fact]
    public void LimitedShopListsItsItemsSellsOneAndIsRefreshedForTheShownPrice()
    {
        // 250 gold pays the first item's 100 with 150 left, and 50 gems pay the refresh's 3 with
        // 47 left.
        PlayFabLocalServer.VirtualCurrency["GC"] = 250;
        PlayFabLocalServer.VirtualCurrency["GM"] = 50;
        Player player = Boot();
        Overlay();
        GameObject ark = new GameObject("main ark");
        // Built inactive and switched on once wired, so the shop and the refresh button start with
        // their fields set.
        ark.SetActive(false);
        PlayFabShop shop = new GameObject("limited shop").AddComponent<PlayFabShop>();
        shop.transform.SetParent(ark.transform);
        shop.StoreID = "LimitedStore";
        shop.isLimited = true;
        // Listed items become children of the shop itself, which is where GetComponentsInChildren
        // finds them below.
        shop.content = shop.transform;
        shop.itemPrefab = Make<PlayFab_UI_ButtonItem>();
        UI_Shop_RefreshLimited refresh = Make<UI_Shop_RefreshLimited>();
        refresh.limitedShopReference = shop;
        ark.AddComponent<UI_CanvasMainArk>();
        ark.SetActive(true);
        // 200 frames let the shop fetch its store and list it.
        EngineHost.Step(200);

        PlayFab_UI_ButtonItem[] buttons = shop.GetComponentsInChildren<PlayFab_UI_ButtonItem>();
        Assert.Equal(new[] { "XP Potion 1", "XP Potion 2" }, new[] { buttons[0].itemName.text, buttons[1].itemName.text });
        // The price text of every listed button, in order.
        Assert.Equal(new[] { "100", "400", "10", "300" }, Array.ConvertAll(buttons, b => b.itemPrice.text));
        Assert.NotNull(buttons[0].itemImage.sprite);
        // The refresh's price before its first use.
        Assert.Equal("3", refresh.itemPrice.text);
        buttons[0].onClickPurchase();
        EngineHost.Step(2);
        Assert.Equal(150, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.Equal(1, player.GetItemAmountByItemId("xp_potion_S_1"));
        // A bought item stays listed but is marked sold out, and it shows the text database's
        // sold-out text in place of its price.
        Assert.True(buttons[0].isSoldOut);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.soldout, buttons[0].itemPrice.text);

        // Refreshing costs the 3 gems shown: 50 − 3 = 47. Afterwards no item is sold out, the
        // button stays usable and the next refresh shows 6.
        refresh.OnPressed();
        EngineHost.Step(200);

        Assert.Equal(47, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(47, player.bank[ItemType.gems]);
        Assert.DoesNotContain(shop.GetComponentsInChildren<PlayFab_UI_ButtonItem>(), b => b.isSoldOut);
        Assert.True(refresh.refresh_Button.interactable);
        Assert.False(refresh.refresh_ButtonGrey.activeSelf);
        Assert.Equal("6", refresh.itemPrice.text);
    }

    [Fact]
    public void DescriptionOfAShopItemWithoutTextsOfItsOwnShowsTheCatalogsNameAndDescription()
    {
        Boot();
        // The tutorial shop is built here for its purchase description panel, which the item's
        // description button fills.
        UI_PurchaseDescriptionPanel panel = TutorialGachaShop(out _, out _, out _);
        GameObject ark = new GameObject("main ark");
        ark.SetActive(false);
        PlayFabShop shop = new GameObject("bundle shop").AddComponent<PlayFabShop>();
        shop.transform.SetParent(ark.transform);
        shop.StoreID = "BundleStore";
        shop.content = shop.transform;
        shop.itemPrefab = Make<PlayFab_UI_ButtonItem>();
        ark.AddComponent<UI_CanvasMainArk>();
        ark.SetActive(true);
        EngineHost.Step(200);

        // Assert.Single fails unless the store lists exactly one button.
        PlayFab_UI_ButtonItem button = Assert.Single(shop.GetComponentsInChildren<PlayFab_UI_ButtonItem>());
        button.OnClickDescription();

        // "gem_bundle" has neither a "gem_bundle_n" nor a "gem_bundle_d" text.
        Assert.Equal("Gem Pack", panel.itemName.text);
        Assert.Equal("A pack of gems.", panel.itemDescription.text);
    }

    /// <summary>The main ark's featured bundle shop of the store "BundleStore", once it has listed its one card.</summary>
    internal static UI_BundleButton ListedBundle()
    {
        Overlay();
        GameObject ark = new GameObject("main ark");
        // The ark stays inactive until the bundle shop and its card template are wired, then is
        // switched on.
        ark.SetActive(false);
        UI_BundleShop bundles = Make<UI_BundleShop>();
        bundles.StoreID = "BundleStore";
        bundles.category = UI_BundleShop.bundleCategory.featured;
        bundles.loadEverything = true;
        UI_BundleButton card = Make<UI_BundleButton>();
        // The card template has one image slot and a loot template for the bundle's items.
        card.bundleImages = new[] { Make<Image>() };
        card.bundleItemPrefab = Make<UI_LootTemplate>().gameObject;
        bundles.bundlePrefab = card.gameObject;
        bundles.transform.SetParent(ark.transform);
        ark.AddComponent<UI_CanvasMainArk>();
        ark.SetActive(true);
        // Five frames let the shop read its store and build the cards.
        EngineHost.Step(5);
        return Assert.Single(bundles.contentList.GetComponentsInChildren<UI_BundleButton>());
    }

    [Fact]
    public void BundleShopListsTheBundlesOfItsStore()
    {
        Boot();
        UI_BundleButton listed = ListedBundle();
        Assert.Equal("Gem Pack", listed.bundleNameText.text);
        // The bundle's listed item shows an amount of 100.
        Assert.Equal("100", listed.bundleItemPanel.GetComponentInChildren<UI_LootTemplate>().lootAmount.text);
        Assert.True(listed.purchaseButton.interactable);
    }

    /// <summary>One hero's part of a triple-hero card: its name, five stars and the four element marks.</summary>
    static UI_BundleItem_TripleHero.heroBar HeroBar()
    {
        UI_BundleItem_TripleHero.heroBar bar = new UI_BundleItem_TripleHero.heroBar { heroName = new GameObject("name").AddComponent<TextMeshProUGUI>(), starGroup = new GameObject("stars").transform, elementGroup = new GameObject("elements").transform };
        // Five stars go under the group, and the card decides how many stay active.
        for (int star = 0; star < 5; star++)
        {
            new GameObject("star").transform.SetParent(bar.starGroup);
        }
        GameObject[] marks = { bar.fireElement = new GameObject("fire"), bar.waterElement = new GameObject("water"), bar.electricElement = new GameObject("electric"), bar.natureElement = new GameObject("nature") };
        // Each element mark goes under the element group.
        Array.ForEach(marks, mark => mark.transform.SetParent(bar.elementGroup));
        return bar;
    }

    [Fact]
    public void TripleHeroBundleCardShowsItsHeroesNamesAndStars()
    {
        Boot();
        Overlay();
        UI_BundleItem_TripleHero card = Make<UI_BundleItem_TripleHero>();
        card.bundleItemPrefab = Make<UI_LootTemplate>().gameObject;
        UI_BundleItem_TripleHero.heroBar[] bars = { card.section1 = HeroBar(), card.section2 = HeroBar(), card.section3 = HeroBar() };

        // The card is filled from the first entry of the local "BundleStore" store, with a bundle
        // panel.
        card.init(PlayFabLocalServer.Stores["BundleStore"][0], Make<UI_BundlePanel>());

        Assert.Equal(new[] { "Blacksmith", "Alien", "Twins" }, Array.ConvertAll(bars, b => b.heroName.text));
        // GetComponentsInChildren skips inactive objects and includes the group's own transform,
        // so Length − 1 counts the stars left showing: 3 of the 5 for each hero.
        Assert.Equal(new[] { 3, 3, 3 }, Array.ConvertAll(bars, b => b.starGroup.GetComponentsInChildren<Transform>().Length - 1));
    }

    [Fact]
    public void BundleCardAtHalfOffCrossesOutAPriceAboveItsOwn()
    {
        // "gem_bundle" sells at $0.99, so before half off it cost $1.98.
        PlayFabLocalServer.Catalog.Find(item => item.ItemId == "gem_bundle").CustomData = "{\"category\":\"3\",\"enUS_Name\":\"Gem Pack\",\"CrossOutText\":\"50\"}";
        Boot();
        Overlay();
        // The product is registered and the purchaser started so the card can read a store price.
        Singleton<Purchaser>.Instance.addProduct("gem_bundle", UnityEngine.Purchasing.ProductType.Consumable);
        Singleton<Purchaser>.Instance.InitPurchaser(ok => { });
        UI_BundleItem card = Make<UI_BundleItem>();
        card.bundleItemPrefab = Make<UI_LootTemplate>().gameObject;

        card.init(PlayFabLocalServer.Stores["BundleStore"][0], Make<UI_BundlePanel>());
        // Five frames let the price arrive on the card.
        EngineHost.Step(5);

        Assert.Equal("$0.99", card.bundlePriceText.text);
        Assert.Equal("$1.98", card.crossoutText.text);
    }

    [Fact]
    public void TappingOnePotionButtonUsesOnePotion()
    {
        // Three small and three medium potions are put on the server before Boot.
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "xp_potion_S_1", ItemInstanceId = "SMALL", RemainingUses = 3 });
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "xp_potion_M_1", ItemInstanceId = "MEDIUM", RemainingUses = 3 });
        Player player = Boot();
        Overlay();
        Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        UI_HeroInformationPanel panel = overlay.HeroInformationPanel = Make<UI_HeroInformationPanel>();
        panel.skinNoticeDot = Make<UI_NoticeDot>();
        panel.potionPrefab = Make<UI_PotionButton>().gameObject;
        // Hero 10001's information panel, with its potion list opened by the potion button.
        panel.setHero(player.heroInventory.GetHero(10001));
        panel.pressPotionButton();
        EngineHost.Step();

        UI_PotionButton[] potions = panel.potionGroup.GetComponentsInChildren<UI_PotionButton>();
        Assert.Equal(3, potions.Length);
        // The first button is the small potion. Using one takes it from 3 to 2 and updates its
        // label, while the medium ones stay at 3.
        potions[0].button.onClick.Invoke();

        Assert.Equal(2, player.GetItemAmountByItemId("xp_potion_S_1"));
        Assert.Equal(3, player.GetItemAmountByItemId("xp_potion_M_1"));
        Assert.Equal("2", potions[0].amountText.text);
    }
}

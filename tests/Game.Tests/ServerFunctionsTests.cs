/*
 * Drives gacha draws, energy refills, level entry costs, event rewards, leaderboard profiles,
 * leftover inventory items, bundle purchases, login rewards and level-finish reports against
 * PlayFabLocalServer, and checks the player's bank and the server's currency and data afterwards.
 * Each test seeds the local server, boots a player, builds only the UI components it needs, calls
 * the action, and then advances the engine with EngineHost.Step so queued server replies arrive.
 * Helpers such as Boot, Make, Overlay, Map, Log and SkillCard come in through the static imports.
 * The constructor and Dispose both reset the engine and the local server, so no test sees another
 * test's currency, inventory or user data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static HeroScreenTests;
using static MetaScreenTests;

public class ServerFunctionsTests : IDisposable
{
    public ServerFunctionsTests()
    {
        EngineHost.Reset();
        // Clearing the scene name starts every test from no scene, whatever an earlier test left
        // there.
        GlobalGameController.currentScene = string.Empty;
        PlayFabLocalServer.Reset();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        PlayFabLocalServer.Reset();
    }

    /// <summary>
    /// Draws are counted through this total of skill levels rather than through the number of
    /// skills, and the tests expect it to rise by one for each draw.
    /// </summary>
    static int SkillLevels(PlayerSave.SkillData skillData)
    {
        int levels = 0;
        skillData.ownedSkills.ForEach(s => levels += s.level);
        return levels;
    }

    /// <summary>The map's gacha shop with the purchase panel and the reward panels it opens, for a player past the tutorial draws.</summary>
    internal static UI_PurchaseDescriptionPanel GachaShop(out GatchaShop shop)
    {
        PlayerSave.TutorialData tutorial = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData;
        tutorial.fakeGatcha1 = tutorial.fakeGatcha2 = tutorial.fakeGatcha3 = tutorial.fakeGatcha4 = tutorial.fakeGatcha5 = false;
        Overlay();
        MapCanvas map = Map();
        map.TopPanelToggler = Make<UI_TopPanelToggler>();
        // The same shop is handed out and set on the map, so a test can call OpenGatcha or read
        // oldSkillLevel10 on the instance the map uses.
        shop = map.GatchaShop = new GameObject("gacha shop").AddComponent<GatchaShop>();
        Make<UI_GachaRewardPanel>().gachaAnimation = Make<UI_OpenGachaAnimation>();
        Make<UI_GachaReward10Panel>();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        overlay.bundlePromotionPanel = Make<UI_BundlePromotionPanel>();
        UI_PurchaseDescriptionPanel panel = overlay.PurchaseDescriptionPanel = Make<UI_PurchaseDescriptionPanel>();
        // Both purchase buttons get an Image added and assigned, so their image fields are set
        // before the panel uses them.
        panel.purchaseButton.image = panel.purchaseButton.gameObject.AddComponent<Image>();
        panel.purchase10Button.image = panel.purchase10Button.gameObject.AddComponent<Image>();
        return panel;
    }

    [Fact]
    public void PreciousDrawPaysItsPriceAndAddsADrawnSkillEachTime()
    {
        PlayFabLocalServer.VirtualCurrency["GM"] = 250;
        PlayFabLocalServer.UserData["skill"] = new UserDataRecord { Value = "{\"ownedSkills\":[{\"id\":\"BallModifier_Chill\",\"level\":1}]}" };
        Player player = Boot();
        UI_PurchaseDescriptionPanel panel = GachaShop(out GatchaShop shop);
        int levels = SkillLevels(player.currentSave.skillData);

        for (int draw = 1; draw <= 2; draw++)
        {
            // The item is set again before every click: currency GM, price 100, and the "precious"
            // draw.
            panel.setNonCatalogItem("GM", 100, null, "Precious ball", "", 1, null, 100, 100, true, true, "precious");
            panel.onClickPurchase();
            EngineHost.Step(2);
            Assert.Equal(levels + draw, SkillLevels(player.currentSave.skillData));
        }

        // Two draws at 100 each from 250 leave 50, both on the server and in the player's bank.
        Assert.Equal(50, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(50, player.bank[ItemType.gems]);
        // the server keeps the drawn levels
        Assert.Equal(levels + 2, SkillLevels(JsonUtility.FromJson<PlayerSave.SkillData>(PlayFabLocalServer.UserData["skill"].Value)));
    }

    [Fact]
    public void NormalDrawsGiveHero10005AndAPassiveWhoseCardShowsItsName()
    {
        // 3000 draws at 1000 each cost exactly 3,000,000, so the coins last through the whole
        // loop.
        PlayFabLocalServer.VirtualCurrency["GC"] = 3000000;
        Player player = Boot();
        UI_PurchaseDescriptionPanel purchase = GachaShop(out _);
        SkillMetaData passive = null;

        // draws are random: up to 3000, until both are drawn
        for (int draw = 0; draw < 3000 && (passive == null || !player.heroInventory.ContainsHero(10005)); draw++)
        {
            purchase.setNonCatalogItem("GC", 1000, null, "Normal ball", "", 1, null, 1000, 1000, true, true, "normal");
            purchase.onClickPurchase();
            EngineHost.Step(2);
            // The null-coalescing assignment keeps the first passive skill found, and later draws
            // do not replace it.
            passive = passive ?? player.currentSave.skillData.ownedSkills.Select(s => Singleton<SkillPool>.Instance.GetSkill(s.id)).FirstOrDefault(s => s.SkillGenre == SkillMetaData.Genre.passive);
        }
        Assert.True(player.heroInventory.ContainsHero(10005));
        UI_SkillCardPanel card = SkillCard(out _);
        // the reward panel's skill button is built without its parts: out of the card's events
        SingleInstance<UI_GachaRewardPanel>.Instance.skillItem.gameObject.SetActive(false);
        // The passive is loaded at the level the player owns, and the card's title must not be
        // left as the placeholder text.
        card.loadSkill(passive, player.GetSkillLevel(passive.ID), true);

        Assert.NotEqual("Skill DisplayName Placeholder", card.titleText.text);
    }

    [Fact]
    public void TenDrawsPayTenPricesAndGiveTenSkills()
    {
        PlayFabLocalServer.VirtualCurrency["GM"] = 1000;
        Player player = Boot();
        UI_PurchaseDescriptionPanel panel = GachaShop(out GatchaShop shop);
        // With 1000 gems, ten precious draws at 100 use them all.
        panel.setNonCatalogItem("GM", 100, null, "Precious ball", "", 1, null, 100, 100, true, true, "precious");

        panel.onClickPurchase10();
        EngineHost.Step(2);

        // One old level is recorded for each of the ten draws.
        Assert.Equal(10, shop.oldSkillLevel10.Length);
        Assert.Equal(0, player.bank[ItemType.gems]);
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GM"]);
    }

    [Fact]
    public void DrawWithTooFewGemsIsRefusedAndSaysSo()
    {
        PlayFabLocalServer.VirtualCurrency["GM"] = 50;
        Player player = Boot();
        GachaShop(out GatchaShop shop);
        UILog log = Log();
        int levels = SkillLevels(player.currentSave.skillData);

        // Calling OpenGatcha on the shop directly sends the draw request without the purchase
        // panel; 50 gems cannot pay the price of 100.
        shop.OpenGatcha("precious", "normal");
        EngineHost.Step(2);

        Assert.True(log.isShowing);
        Assert.EndsWith(PlayFabErrorCode.InsufficientFunds.ToString(), log.text.text);
        // A refused draw takes no gems on the server and adds no skill levels.
        Assert.Equal(50, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(levels, SkillLevels(player.currentSave.skillData));
    }

    /// <summary>Boots with the vitality and gems given on the server and opens the energy panel.</summary>
    static UI_EnergyPanel EnergyPanel(int vitality, int gems, out Player player)
    {
        PlayFabLocalServer.VirtualCurrency["VT"] = vitality;
        PlayFabLocalServer.VirtualCurrency["GM"] = gems;
        player = Boot();
        Overlay();
        // hasChooseVT is set before the panel is made and shown.
        player.currentSave.tutorialData.hasChooseVT = true;
        UI_EnergyPanel panel = Make<UI_EnergyPanel>();
        panel.showPanel();
        EngineHost.Step();
        return panel;
    }

    [Fact]
    public void EnergyRefillWithGemsAddsTheVitalityItemsAmount()
    {
        // From 0 vitality and 100 gems, one refill must give 12 vitality for 20 gems, leaving 80
        // in the bank and on the server, and must count one purchase attempt for the day.
        UI_EnergyPanel panel = EnergyPanel(0, 100, out Player player);

        panel.OnRefillPressed();
        EngineHost.Step(3);

        Assert.Equal(12, player.bank[ItemType.vitality]);
        Assert.Equal(80, player.bank[ItemType.gems]);
        Assert.Equal(80, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(1, player.currentSave.basicData.energyPurchasesAttemptedToday);
    }

    [Fact]
    public void GemRefillStopsAtTheMaximumVitality()
    {
        // Starting from 2, the refill must end at 12 and no higher, the same total as a refill
        // from 0.
        UI_EnergyPanel panel = EnergyPanel(2, 100, out Player player);

        panel.OnRefillPressed();
        EngineHost.Step(3);

        Assert.Equal(12, PlayFabLocalServer.VirtualCurrency["VT"]);
        Assert.Equal(12, player.bank[ItemType.vitality]);
    }

    [Fact]
    public void OfflineEnergyPanelShowsTheDevicesOwnVitality()
    {
        // Offline, no server values are seeded; vitality is set on the device only.
        Player player = Boot(offline: true);
        player.setBank(ItemType.vitality, 1);
        Overlay();
        player.currentSave.tutorialData.hasChooseVT = true;
        UI_EnergyPanel panel = Make<UI_EnergyPanel>();

        panel.showPanel();
        // After 60 steps the panel must still show the 1 set locally, with nothing replacing it.
        EngineHost.Step(60);

        Assert.Equal(1, player.bank[ItemType.vitality]);
    }

    /// <summary>The map's canvas and overlay with its energy panel, and an unlocked level 1 of the vitality cost given.</summary>
    static LevelPoint MapLevel(Player player, int vitalityCost, out MapCanvas canvas, out UI_EnergyPanel energy)
    {
        Overlay();
        canvas = Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        energy = overlay.EnergyPanel = Make<UI_EnergyPanel>();
        // The vitality cost is set on the level's dynamic data before the step and before the
        // information panel is shown, so the panel shows this cost.
        LevelPoint point = PrebattleLevel(player, overlay);
        point.DynamicLevelData.vitalityCost = vitalityCost;
        EngineHost.Step();
        canvas.ShowInformationPanel(point);
        return point;
    }

    [Fact]
    public void FightTakesTheEntryFromTheDevicesVitalityAsFromTheServers()
    {
        PlayFabLocalServer.VirtualCurrency["VT"] = 7;
        Player player = Boot();
        player.currentSave.tutorialData.hasChooseVT = true;
        // A cost of 3 from 7 must leave 4 on the server and in the bank.
        MapLevel(player, 3, out MapCanvas canvas, out UI_EnergyPanel energy);

        canvas.StartBattle();
        EngineHost.Step(60);

        Assert.Equal(4, PlayFabLocalServer.VirtualCurrency["VT"]);
        Assert.Equal(4, player.bank[ItemType.vitality]);
        Singleton<GlobalGameController>.Instance.BackToMap();
        EngineHost.Step(3);
        // The next level costs 5 against the 4 left, so starting it must open the energy panel's
        // foreground instead of a battle.
        MapLevel(player, 5, out canvas, out energy);
        canvas.StartBattle();
        Assert.True(energy.foreground.activeSelf);
    }

    [Fact]
    public void VitalityBelowItsMaxCountsDownToTheNextPoint()
    {
        UI_EnergyPanel panel = EnergyPanel(2, 100, out Player player);

        Assert.Equal(2, player.bank[ItemType.vitality]);
        // 24 points a day: the next one in an hour
        Assert.StartsWith("00:59:", panel.textbox.text);
        // A refill costs 20 gems, the same amount the refill test takes from 100.
        Assert.Equal("20", panel.priceText.text);
    }

    [Fact]
    public void EventTierClaimedPaysItsReward()
    {
        Player player = Boot();
        Map();
        Activity_PlayerAction action = new Activity_PlayerAction { activityID = "kills", currentAmount = 30 };
        action.myRewards.Add(new tieredActivityReward { neededAmount = 10 });
        // The second tier needs 20, and the action's count of 30 meets it; its rewards are 5 gems
        // and 2 potions given with "1" as an extra argument.
        action.myRewards.Add(new tieredActivityReward { neededAmount = 20, myRewards = { new Reward(ItemType.gems, 5), new Reward(ItemType.xpPotion, 2, "1", "") } });
        EventActivity ea = new EventActivity { eventID = "week" };
        ea.activities.Add(action);
        Singleton<ActivityPool>.Instance.activities = new List<EventActivity> { ea };
        UI_EventPanel_TieredRewardPanel tier = Make<UI_EventPanel_TieredRewardPanel>();
        // Index 1 ties this panel to the second tier, so ClaimedRewards must hold exactly 1 after
        // the claim.
        tier.init(1, action.myRewards[1], action);

        tier.claim();
        EngineHost.Step(3);

        Assert.Equal(new[] { 1 }, action.ClaimedRewards);
        Assert.False(tier.claimButton.interactable);
        Assert.Equal(5, player.bank[ItemType.gems]);
        // The potion reward is expected to show up as 2 of the item id xp_potion_S_1.
        Assert.Equal(2, player.GetItemAmountByItemId("xp_potion_S_1"));
        // Claiming must also write the questBasic user data to the server.
        Assert.True(PlayFabLocalServer.UserData.ContainsKey("questBasic"));
    }

    [Fact]
    public void LeaderboardRowOpensThePlayersProfile()
    {
        Player player = Boot();
        player.currentSave.heroData.heroSequenceIDs = new[] { 10001 };
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        // Step(180) gives the upload three seconds, counting sixty steps as one second as the
        // events test does.
        EngineHost.Step(180);
        UIFriendPersonalPage page = Make<UIFriendPersonalPage>();
        page.teamIcons = new[] { new GameObject("icon").AddComponent<Image>() };
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().UIFriendPersonalPage = page;
        UI_LeaderboardItem row = new GameObject("row").AddComponent<UI_LeaderboardItem>();
        Button button = row.gameObject.AddComponent<Button>();
        // The row points at the signed-in player's own id.
        row.pID = Singleton<PlayFabManager>.Instance.PlayFabId;

        row.onPressed();
        // The button is disabled while the profile request is pending and enabled again once the
        // reply arrives.
        Assert.False(button.interactable);
        EngineHost.Step(2);

        Assert.True(button.interactable);
        Assert.True(page.panel.activeSelf);
        Assert.Equal(row.pID, page.playfabID);
        Assert.True(page.teamIcons[0].gameObject.activeSelf);
    }

    [Fact]
    public void LeaderboardRowOfAnotherPlayerShowsThatPlayersTeamAndSignature()
    {
        // The signature is seeded before the first boot, so it belongs to the first player's
        // account.
        PlayFabLocalServer.UserData["signature"] = new UserDataRecord { Value = "first player" };
        Boot().currentSave.heroData.heroSequenceIDs = new[] { 10001, 10002 };
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        EngineHost.Step(180);
        string first = Singleton<PlayFabManager>.Instance.PlayFabId;
        // a new player on the device signs in and keeps a team of their own
        EngineHost.Reset();
        PlayerSaveIO.DeleteMetaInfo();
        Boot().currentSave.heroData.heroSequenceIDs = new[] { 10001 };
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        EngineHost.Step(180);
        UIFriendPersonalPage page = Make<UIFriendPersonalPage>();
        page.teamIcons = new[] { new GameObject("icon").AddComponent<Image>(), new GameObject("icon").AddComponent<Image>() };
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().UIFriendPersonalPage = page;
        UI_LeaderboardItem row = new GameObject("row").AddComponent<UI_LeaderboardItem>();
        row.gameObject.AddComponent<Button>();
        row.pID = first;

        row.onPressed();
        EngineHost.Step(2);

        Assert.NotEqual(first, Singleton<PlayFabManager>.Instance.PlayFabId);
        // The second icon is only shown for the first player's two-hero team, since the new player
        // has one hero.
        Assert.True(page.teamIcons[1].gameObject.activeSelf);
        Assert.Equal("first player", page.signatureText.text);
    }

    [Fact]
    public void RandomHeroItemLeftOverBecomesATwoStarHeroThePlayerLacked()
    {
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "randomHeroCharacter", ItemInstanceId = "RANDOM", RemainingUses = 1 });
        Player player = Boot();
        EngineHost.Step(5);

        // Exactly one two-star hero must appear, with a matching hero item in the player's items,
        // and the random-hero item must be gone from the server.
        Hero hero = Assert.Single(player.heroInventory.Heros, h => h.Star == 2);
        Assert.Contains(player.items, i => i.id == "hero_" + hero.ID);
        Assert.DoesNotContain(PlayFabLocalServer.Inventory, i => i.ItemId == "randomHeroCharacter");
    }

    [Fact]
    public void RandomHeroItemLeftOverWithEveryTwoStarHeroOwnedGivesTwiceItsGemsPerStar()
    {
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "randomHeroCharacter", ItemInstanceId = "RANDOM", RemainingUses = 1 });
        // These four hero items cover every two-star hero this test counts, so the random item
        // cannot turn into a hero.
        foreach (int id in new[] { 10002, 10003, 10005, 10007 })
        {
            PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "hero_" + id, ItemInstanceId = "H" + id, RemainingUses = 1 });
        }
        PlayFabLocalServer.VirtualCurrency["GM"] = 0;
        Boot();
        EngineHost.Step(5);

        // The expected 2 * 100 reads as two stars times a per-star amount, doubled as the test's
        // name says; the gems start from 0.
        Assert.Equal(2 * 100, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.DoesNotContain(PlayFabLocalServer.Inventory, i => i.ItemId == "randomHeroCharacter");
    }

    [Fact]
    public void BundleCardShowsItsCatalogPriceAndABuyIsRefusedAsUnpaid()
    {
        Boot();
        UI_BundleButton card = ListedBundle();
        string failure = null;
        Action<string> onFail = reason => failure = reason;
        Purchaser.onPurchaserFailCallback += onFail;
        try
        {
            card.purchaseBundle();
        }
        finally
        {
            Purchaser.onPurchaserFailCallback -= onFail;
        }

        // The card's price text must match the catalog price, while the buy itself is refused with
        // PaymentDeclined and no payment is taken.
        Assert.Equal("$0.99", card.bundlePriceText.text);
        Assert.Equal(UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined.ToString(), failure);
    }

    [Fact]
    public void LoginRewardDayOfPotionsGrantsThem()
    {
        Player player = Boot();
        Overlay();
        player.currentSave.basicData.showLoginRewardPanel = true;
        // With two login days, the second tile is the one that can be claimed.
        player.currentSave.basicData.loginDays = 2;
        player.currentSave.mapData.farthestLevelPointId = 3;
        UI_LoginRewardPanel panel = Make<UI_LoginRewardPanel>();
        new GameObject("overlay").AddComponent<UI_CanvasOverlay>().LoginRewardPanel = panel;
        UI_LoginReward tile = Make<UI_LoginReward>();
        tile.itemImage.gameObject.AddComponent<UIToggleImageGreyScale>();
        panel.itemPrefab = tile.gameObject;
        panel.showPanel();
        EngineHost.Step(2);

        // Index 1 is the second day's tile among the tiles built from the prefab.
        UI_LoginReward day2 = panel.contentPanel.GetComponentsInChildren<UI_LoginReward>()[1];
        Assert.True(day2.claimButton.interactable);
        day2.claim();
        EngineHost.Step(180);

        Assert.Equal(2, player.GetItemAmountByItemId("xp_potion_S_1"));
        // Both the device and the server inventory must hold 2 potions after the claim.
        Assert.Equal(2, PlayFabLocalServer.Inventory.Find(i => i.ItemId == "xp_potion_S_1").RemainingUses);
    }

    [Fact]
    public void LevelFinishReportBanksTheBattlesTakeAtTheServersTotals()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 1000;
        Player player = Boot();
        Overlay();
        Log();
        // a map level's battle
        new GameObject("battle").AddComponent<BattleController>();
        // 120 coins and 3 diamonds are taken in battle; they must be banked as 1000 + 120 = 1120
        // gold on the server and locally, with 3 gems, and the collected coins must go back to 0.
        player.collectedCoins = 120;
        player.collectedDiamonds = 3;
        CommunicationController communication = Singleton<CommunicationController>.Instance;

        // InitPos with a win result is called before LevelFinishComm sends the report.
        communication.InitPos(BattleController.Result.win);
        communication.LevelFinishComm();
        EngineHost.Step(2);

        Assert.True(communication.posRequestAllSuccess);
        Assert.Equal(1120, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.Equal(1120, player.bank[ItemType.gold]);
        Assert.Equal(3, player.bank[ItemType.gems]);
        Assert.Equal(0, player.collectedCoins);
    }

    [Fact]
    public void EventsLoadOnlineFromTheServersTitleData()
    {
        Boot();
        // a second of the server clock
        EngineHost.Step(60);

        Assert.True(Singleton<ActivityPool>.Instance.initialized);
        // The daily_quests event must come from the server's title data, since the test adds no
        // events itself.
        Assert.Contains(Singleton<ActivityPool>.Instance.activities, ea => ea.eventID == "daily_quests");
    }

    [Fact]
    public void ASavedEventWithABonusIsCompleteOnceItsTiersAreClaimedAfterALoad()
    {
        Player player = Boot();
        Activity_PlayerAction action = new Activity_PlayerAction { activityID = "kills", currentAmount = 30 };
        action.myRewards.Add(new tieredActivityReward { neededAmount = 10 });
        EventActivity ea = new EventActivity { eventID = "week", disappearsOnCompletion = true };
        ea.activities.Add(action);
        ea.activities.Add(new Activity_AttributeBonus { activityID = "strong" });
        ActivityPool pool = Singleton<ActivityPool>.Instance;
        pool.activities = new List<EventActivity> { ea };
        // the event goes into the save, which is then loaded back
        pool.updateActivities();
        pool.loadPlayerActivityData();

        action.ClaimedRewards.Add(0);
        pool.savePlayerActivityData();

        // Claiming the only tier of the only tiered activity must mark the event complete both in
        // the save and on the object, even though it also has a bonus activity without tiers.
        Assert.True(player.currentSave.questBasic.savedActivities.Find(ead => ead.eventID == "week").complete);
        Assert.True(ea.isComplete());
    }

    [Fact]
    public void AnEventHasEndedOnlyOnceItsEndDateIsPast()
    {
        Boot();

        // A year of 9999 is still ahead and 2000 is past, so neither case depends on today's date.
        Assert.False(EventActivity.hasEnded(new customDate(9999, 1, 1, 0)));
        Assert.True(EventActivity.hasEnded(new customDate(2000, 1, 1, 0)));
    }

    [Fact]
    public void GachaRepeatTestMakesItsDrawsAndWritesItsStatistics()
    {
        PlayFabLocalServer.VirtualCurrency["GM"] = 3500;
        Boot();
        GachaShop(out GatchaShop _);
        UILog log = Log();
        GatchaShop shop = Make<GatchaShop>();
        // The text fields set how many draws of each kind the repeating test makes: 2 precious, 1
        // ultimate and 1 ten-draw.
        shop.precious.text = "2";
        shop.ultimate.text = "1";
        shop.tenlian.text = "1";

        shop.StartRepeatingTest();
        // The test waits four spans of 180 steps plus ten more steps, then expects every gem to
        // have been spent.
        EngineHost.Step(4 * 180 + 10);

        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal("Finish", log.text.text);
        // The statistics are written to log.txt under persistentDataPath, and the test only checks
        // that the file contains the dust total.
        Assert.Contains("Total dust", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "log.txt")));
    }
}

/*
 * These tests drive the meta screens of a game booted online against the in-process PlayFab local
 * server. They cover hero XP potions, evolving, skill dust upgrades, gacha skill equipping,
 * soul-stone rewards, powerup upgrades, the battle deck, event quest claims, XP sync at sign-in,
 * an online reset and offline lab research. Each test seeds the server's inventory, currency or
 * user data, boots, builds only the panels it needs and steps frames so that server calls can
 * finish. It then asserts on the player, the bank and the server's stored state. Helpers such as
 * Boot, Make, Overlay and EmptyServer are reached through the static imports. Setup and Dispose
 * reset the world, the scene name, the save file and the server, so no state crosses between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MetaScreenTests;
using static ServerFunctionsTests;

public class HeroScreenTests : IDisposable
{
    /// <summary>
    /// The scene name is cleared so that a boot does not start from a scene left by an earlier
    /// test. The save and the server are emptied so the player is built only from what this test
    /// seeds.
    /// </summary>
    public HeroScreenTests()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        GlobalGameController.currentScene = string.Empty;
        PlayerSaveIO.DeleteSave();
        EmptyServer();
    }

    /// <summary>
    /// The same cleanup runs after each test, so server data seeded or written here cannot reach
    /// the next test, even one in another class.
    /// </summary>
    public void Dispose()
    {
        EngineHost.Reset();
        PlayerSaveIO.DeleteSave();
        EmptyServer();
    }

    /// <summary>The same player signs in again, as at the next start of the game.</summary>
    static Player Reboot()
    {
        EngineHost.Reset();
        GlobalGameController.currentScene = string.Empty;
        return Boot();
    }

    /// <summary>
    /// The panel gets a notice dot and a potion button prefab, for the potion list to copy.
    /// </summary>
    static UI_HeroInformationPanel HeroPanel()
    {
        UI_HeroInformationPanel panel = Make<UI_HeroInformationPanel>();
        panel.skinNoticeDot = Make<UI_NoticeDot>();
        panel.potionPrefab = Make<UI_PotionButton>().gameObject;
        return panel;
    }

    [Fact]
    public void TwoPotionsRaiseTheHerosXpAndTheMapStillStartsABattle()
    {
        // Two single-use potions, expected together to add 600 XP to the hero.
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "xp_potion_S_1", ItemInstanceId = "SMALL", RemainingUses = 1 });
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "xp_potion_M_1", ItemInstanceId = "BIG", RemainingUses = 1 });
        PlayFabLocalServer.VirtualCurrency["VT"] = 5;
        Player player = Boot();
        Overlay();
        MapCanvas canvas = Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        UI_HeroInformationPanel panel = overlay.HeroInformationPanel = HeroPanel();
        LevelPoint point = PrebattleLevel(player, overlay);
        Hero hero = player.heroInventory.GetHero(10001);
        int xp = hero.CurXP;

        panel.setHero(hero);
        panel.pressPotionButton();
        // Each potion button that is still clickable is pressed once, so both potions are used.
        foreach (UI_PotionButton potion in panel.potionGroup.GetComponentsInChildren<UI_PotionButton>())
        {
            if (potion.button.interactable)
            {
                potion.button.onClick.Invoke();
            }
        }
        panel.hidePanel();
        // Three frames let the potion use and the XP write reach the server before the checks.
        EngineHost.Step(3);

        Assert.Equal(xp + 600, hero.CurXP);
        Assert.Empty(PlayFabLocalServer.Inventory);
        // The hero's XP is stored on the server as JSON under the key "10001_xp".
        Assert.Contains("\"xp\":" + (xp + 600), PlayFabLocalServer.UserData["10001_xp"].Value);
        canvas.ShowInformationPanel(point);
        // After the panel is hidden, starting a battle from the map must still switch to the
        // battle scene within 60 frames.
        canvas.StartBattle();
        EngineHost.Step(60);
        Assert.Equal("BattleScene", GlobalGameController.currentScene);
    }

    [Fact]
    public void EvolveTakesTheCoinsAndStonesAndTheTierStaysAtTheNextBootThenTooFewIsShown()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 1000;
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "soulstone_10001", ItemInstanceId = "STONES", RemainingUses = 100 });
        Player player = Boot();
        Overlay();
        Map();
        Log();
        UI_HeroInformationPanel panel = HeroPanel();
        Hero hero = player.heroInventory.GetHero(10001);
        // The costs are read from the hero's own tables for the next tier, so the expected
        // balances follow whatever those tables say.
        int tier = hero.Tier, coins = Hero.NextTierCoins(tier + 1), stones = Hero.NextTierSoulStone(tier + 1);

        panel.setHero(hero);
        // With 1000 coins and 100 stones, the cost check is expected to show the interactable
        // evolve button.
        panel.setEvolveCost();
        Assert.True(panel.evolveButton.gameObject.activeSelf);
        panel.OnEvolveButtonPressed();
        EngineHost.Step(5);

        Assert.Equal(tier + 1, hero.Tier);
        // The coins leave both the server balance under "GC" and the local gold bank.
        Assert.Equal(1000 - coins, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.Equal(1000 - coins, player.bank[ItemType.gold]);
        Assert.Equal(100 - stones, player.GetItemAmountByItemId("soulstone_10001"));
        // After a fresh boot the new tier must still hold. With the remaining coins, the next
        // evolve is expected to show the disabled button and the too-poor price colour.
        player = Reboot();
        Overlay();
        Map();
        Log();
        panel = HeroPanel();
        hero = player.heroInventory.GetHero(10001);
        Assert.Equal(tier + 1, hero.Tier);
        panel.setHero(hero);
        panel.setEvolveCost();
        Assert.True(panel.evolveButtonUninteractable.gameObject.activeSelf);
        Assert.Equal(SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor, panel.coinText.color);
    }

    /// <summary>The skill panel's skill card and the description panel its dust button opens, on the scene's overlay.</summary>
    internal static UI_SkillCardPanel SkillCard(out UI_SkillDescriptionPanel panel)
    {
        // The overlay already in the scene is reused if there is one, and it gets a new skill
        // panel, so code that finds the overlay by its single instance reaches this panel.
        UI_SkillPanel skills = (SingleInstance<UI_CanvasOverlay>.Instance ?? new GameObject("overlay").AddComponent<UI_CanvasOverlay>()).SkillPanel = Make<UI_SkillPanel>();
        skills.skillButtonPrefab.gameObject.SetActive(false); // a prefab, not in the scene
        UI_SkillCardPanel card = Make<UI_SkillCardPanel>();
        // The equippable prefab gets an image, a grey-scale toggle and a text child, so copies of
        // it have the components the card uses.
        card.equippablePrefab.AddComponent<Image>();
        card.equippablePrefab.AddComponent<UIToggleImageGreyScale>();
        new GameObject("notice").AddComponent<TextMeshProUGUI>().transform.SetParent(card.equippablePrefab.transform);
        panel = Make<UI_SkillDescriptionPanel>();
        panel.upgradeButton.gameObject.AddComponent<UIToggleImageGreyScale>();
        panel.upgradeButtonText.gameObject.AddComponent<UIToggleImageGreyScale>();
        panel.skillDescriptionItemPrefab = Make<UI_SkillDescriptionItem>().gameObject;
        return card;
    }

    [Fact]
    public void SkillUpgradeIsOffWithTooLittleDustAndWithEnoughRaisesTheLevelAndTakesTheDust()
    {
        Player player = Boot();
        Overlay();
        UI_SkillCardPanel card = SkillCard(out UI_SkillDescriptionPanel panel);
        SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill("BallModifier_Chill");
        skill.Level = 1;
        player.AddSkill(skill.ID, 1);
        int price = Singleton<PlayFabManager>.Instance.GetSkillValueOfNextLevel(skill);
        // The balance is left one dust short of the next level's price, so the upgrade button must
        // start disabled.
        Singleton<PlayFabManager>.Instance.addCurrency("SD", price - 1);
        EngineHost.Step(2);

        card.loadSkill(skill, 1, false);
        card.OnPressSkillDustButton();
        Assert.False(panel.upgradeButton.interactable);
        // Adding one more dust makes the balance exactly the price, and initDustPanel re-checks
        // the button against it.
        Singleton<PlayFabManager>.Instance.addCurrency("SD", 1);
        EngineHost.Step(2);
        panel.initDustPanel(skill);
        Assert.True(panel.upgradeButton.interactable);
        panel.onPressUpgrade();
        // Because the price is exactly the balance, the dust is expected to end at 0 both in the
        // bank and on the server's "SD" balance.
        EngineHost.Step(180);

        Assert.Equal(2, skill.Level);
        Assert.Equal(2, player.GetSkillLevel(skill.ID));
        Assert.Equal(0, player.bank[ItemType.skillDust]);
        Assert.Equal(0, PlayFabLocalServer.VirtualCurrency["SD"]);
        // The server's "skill" record must store the new level.
        Assert.Contains("\"level\":2", PlayFabLocalServer.UserData["skill"].Value);
    }

    [Fact]
    public void SkillAtItsTopLevelShowsNoUpgradeAndAForcedOneTakesNoDust()
    {
        PlayFabLocalServer.VirtualCurrency["SD"] = 1000;
        Player player = Boot();
        Overlay();
        UI_SkillCardPanel card = SkillCard(out UI_SkillDescriptionPanel panel);
        SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill("BallModifier_Chill");
        // The skill is given at its top level, so no upgrade section should show.
        player.AddSkill(skill.ID, skill.MaxLevel);

        card.loadSkill(skill, skill.MaxLevel, false);
        card.OnPressSkillDustButton();
        Assert.False(panel.lowerUpgradeSection.activeSelf);
        // Pressing upgrade anyway must leave the level and all 1000 dust untouched, both locally
        // and on the server.
        panel.onPressUpgrade();
        EngineHost.Step(180);

        Assert.Equal(skill.MaxLevel, player.GetSkillLevel(skill.ID));
        Assert.Equal(1000, player.bank[ItemType.skillDust]);
        Assert.Equal(1000, PlayFabLocalServer.VirtualCurrency["SD"]);
    }

    [Fact]
    public void DrawnSkillOfAnOwnedLaterHeroIsEquippedOnIt()
    {
        PlayFabLocalServer.VirtualCurrency["GM"] = 100;
        // The server holds two heroes, 10001 and 10004. The catalog entry is changed so that
        // buying it draws the BlackSmith ultimate skill.
        PlayFabLocalServer.UserData["hero"] = new UserDataRecord { Value = JsonUtility.ToJson(new PlayerSave.HerosData { heros = { new HeroMetaData(10001, 1), new HeroMetaData(10004, 1) } }) };
        PlayFabLocalServer.Catalog.Find(i => i.ItemId == "gacha_precious").CustomData = "{\"type\":\"gacha\",\"draws\":\"UltimateSkill_BlackSmith\"}";
        Player player = Boot();
        UI_PurchaseDescriptionPanel purchase = GachaShop(out _);
        purchase.setNonCatalogItem("GM", 100, null, "Precious ball", "", 1, null, 100, 100, true, true, "precious");
        // The purchase spends the seeded 100 "GM", and the two frames let the draw finish.
        purchase.onClickPurchase();
        EngineHost.Step(2);
        UI_SkillCardPanel card = SkillCard(out _);
        // the reward panel's skill button is built without its parts: out of the card's events
        SingleInstance<UI_GachaRewardPanel>.Instance.skillItem.gameObject.SetActive(false);

        card.loadSkill(Singleton<SkillPool>.Instance.GetSkill("UltimateSkill_BlackSmith"), player.GetSkillLevel("UltimateSkill_BlackSmith"), true);
        // Equipping must put the drawn skill at level 1 on hero 10004, not on the first hero.
        card.OnPressEquip();

        Assert.Equal(1, player.heroInventory.GetHero(10004).GetrEquippedSkillLevel("UltimateSkill_BlackSmith"));
    }

    [Fact]
    public void SkillRewardOfALevelAlreadyOwnedLoadsItsCardWithoutAGachaShop()
    {
        Player player = Boot();
        Overlay();
        Map();
        UI_SkillCardPanel card = SkillCard(out _);
        SkillMetaData skill = Singleton<SkillPool>.Instance.GetSkill("BallModifier_Chill");
        player.AddSkill(skill.ID, 2);

        // The player owns level 2, but the card is loaded at level 1 as a reward. The card is
        // still expected to show the skill's name, and the skill panel must be left with no
        // current hero.
        card.loadSkill(skill, 1, true);

        Assert.Equal(skill.DisplayName, card.titleText.text);
        Assert.Null(SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero);
    }

    [Fact]
    public void SoulStoneOfALaterHeroWonAsARewardReachesTheInventory()
    {
        Player player = Boot();
        Overlay();
        UI_RewardPanel rewards = Make<UI_RewardPanel>();

        // The reward's item ID "10005" becomes the inventory item "soulstone_10005", with an
        // amount of 3.
        UIBattleResultPage.giveRewards(new List<Reward> { new Reward(ItemType.soulStone, 3, "10005", string.Empty) });
        EngineHost.Step(3);

        Assert.Equal(3, player.GetItemAmountByItemId("soulstone_10005"));
        // The reward panel is expected to list exactly one entry, named after that hero's stone.
        Assert.Equal("Bomber Stone", Assert.Single(rewards.rewardList).name);
    }

    [Fact]
    public void PowerupCardUpgradeTakesItsStonesAndKeepsItsTier()
    {
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "pustone_satellite_1", ItemInstanceId = "PUSTONES", RemainingUses = 5 });
        Player player = Boot();
        // A satellite powerup at tier 1 is added after boot, so the lab finds one card to build.
        player.currentSave.upData.powerupsSaveData.Add(new PowerupMetaData(PowerUp.Genre.satellite, 1, 1));
        Overlay();
        UI_Global_PriceColorImage.Instance.puGenreImages = new Sprite[5];
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        overlay.PowerupCardPanel = Make<UI_PowerupCardPanel>();
        UI_LaboratoryPanel lab = Map().LaboratoryPanel;
        lab.powerupCardPrefab = Make<UI_PowerupCard>().gameObject;
        // The lab builds its cards in a coroutine, and 30 frames give it time to finish.
        lab.StartCoroutine(lab.loadPowerupPanel());
        EngineHost.Step(30);

        // Clicking the first card opens the powerup card panel whose node performs the upgrade.
        lab.powerupPanel.GetComponentInChildren<UI_PowerupCard>().button.onClick.Invoke();
        overlay.PowerupCardPanel.powerupPanelNode.Upgrade();
        EngineHost.Step(180);

        Assert.Equal(0, player.GetItemAmountByItemId("pustone_satellite_1"));
        Assert.Empty(PlayFabLocalServer.Inventory);
        // All 5 stones are used up locally and on the server. A fresh boot must read tier 2 back
        // from the stored save.
        Assert.Equal(2, Reboot().currentSave.upData.powerupsSaveData[0].tier);
    }

    [Fact]
    public void HeroPanelDeckGivesALaterHeroThePowerupOfItsOwnSlotWhenAnEarlierSavedHeroIsGone()
    {
        PlayFabLocalServer.UserData["hero"] = new UserDataRecord { Value = JsonUtility.ToJson(new PlayerSave.HerosData { heros = { new HeroMetaData(10001, 1), new HeroMetaData(10004, 1) } }) };
        Player player = Boot();
        Overlay();
        UI_Global_PriceColorImage.Instance.puGenreImages = new Sprite[5];
        // The saved deck's middle slot holds 0, a hero that is gone. powerupSequence gives each
        // slot an index into the powerup list, with -1 meaning none.
        PowerupMetaData gone = new PowerupMetaData(PowerUp.Genre.satellite, 1, 1), own = new PowerupMetaData(PowerUp.Genre.tail, 1, 1);
        player.currentSave.upData.powerupsSaveData.Add(gone);
        player.currentSave.upData.powerupsSaveData.Add(own);
        // the middle slot's hero has left the team since the deck was saved
        player.currentSave.heroData.heroSequenceIDs = new[] { 10001, 0, 10004 };
        player.currentSave.upData.powerupSequence = new[] { -1, 0, 1 };
        UI_HeroPanelContentFiller filler = Make<UI_HeroPanelContentFiller>();
        filler.BattleDeckPrefab = Make<UI_Ark_HeroButton>().gameObject;

        filler.StartCoroutine(filler.loadBattleDeck());
        EngineHost.Step(10);

        UI_Ark_HeroButton[] deck = filler.BattleDeckPanel.GetComponentsInChildren<UI_Ark_HeroButton>();
        // Slot 0 (10001) and slot 2 (10004) give two buttons. The second button is slot 2's hero,
        // whose sequence entry 1 points to `own`, not to `gone` at index 0.
        Assert.Equal(10004, deck[1].myID);
        Assert.Same(own, deck[1].myHero.powerupData);
    }

    [Fact]
    public void EventPanelOpensAndAFinishedQuestsTierIsPaid()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 100;
        Player player = Boot();
        Overlay();
        Map();
        UI_CanvasOverlay overlay = new GameObject("overlay").AddComponent<UI_CanvasOverlay>();
        UI_EventPanel panel = overlay.EventPanel = Make<UI_EventPanel>();
        // the panel's prefabs, not in the scene
        Transform prefabs = new GameObject("prefabs").transform;
        // The inactive parent keeps the prefabs out of active scene searches.
        prefabs.gameObject.SetActive(false);
        UI_EventPanel_Button eventButton = Make<UI_EventPanel_Button>();
        eventButton.myDot = Make<UI_NoticeDot>();
        eventButton.myDot.transform.SetParent(eventButton.transform);
        eventButton.selectedImage.SetActive(false);
        eventButton.transform.SetParent(prefabs);
        panel.upperEventButtonPrefab = eventButton.gameObject;
        panel.lowerTieredRewardPrefab = Make<UI_EventPanel_TieredRewardPanel>().gameObject;
        panel.lowerTieredRewardPrefab.transform.SetParent(prefabs);
        int gems = player.bank[ItemType.gems];
        // Taking all 100 gold empties that currency, which the "quest_bankrupt" activity counts
        // toward its tier.
        Singleton<PlayFabManager>.Instance.subtractCurrency("GC", 100, true);
        EngineHost.Step(2);

        panel.showPanel();
        EngineHost.Step();
        // The claim button for the bankrupt quest is expected to be enabled, and claiming it pays
        // 5 gems to both the bank and the server's "GM" balance.
        UI_EventPanel_TieredRewardPanel bankrupt = Array.Find(panel.lowerVerticalContent.GetComponentsInChildren<UI_EventPanel_TieredRewardPanel>(), t => t.myAPA.activityID == "quest_bankrupt");
        Assert.True(bankrupt.claimButton.interactable);
        bankrupt.claim();
        EngineHost.Step(5);

        Assert.Equal(gems + 5, player.bank[ItemType.gems]);
        Assert.Equal(gems + 5, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.True(bankrupt.claimedMark.activeSelf);
    }

    [Fact]
    public void ASignInKeepsTheServersXpOfAHeroEvolvedPastTheCapOfItsSavedTier()
    {
        // The saved hero list still holds the hero at tier 0's cap, 38400 XP for level 10; its own record is newer.
        int capXp = 38400, xp = capXp + 5000;
        PlayFabLocalServer.UserData["hero"] = new UserDataRecord { Value = JsonUtility.ToJson(new PlayerSave.HerosData { heros = { new HeroMetaData { id = 10001, currentXP = capXp } } }) };
        // The hero's own record says tier 1 with 5000 more XP. The sign-in must take the tier and
        // the XP from it rather than from the older list.
        PlayFabLocalServer.UserData["10001_xp"] = new UserDataRecord { Value = "{\"xp\":" + xp + ",\"tier\":1}" };
        Player player = Boot();

        Hero hero = player.heroInventory.GetHero(10001);
        Assert.Equal(1, hero.Tier);
        Assert.Equal(xp, hero.CurXP);
    }

    [Fact]
    public void ResetOnlineStartsAFreshPlayerWithNoCurrencyAtTheNextBoot()
    {
        PlayFabLocalServer.Inventory.Add(new ItemInstance { ItemId = "xp_potion_S_1", ItemInstanceId = "POTION", RemainingUses = 3 });
        PlayFabLocalServer.VirtualCurrency["GC"] = 500;
        PlayFabLocalServer.VirtualCurrency["GM"] = 40;
        PlayFabLocalServer.UserData["10001_xp"] = new UserDataRecord { Value = "{\"xp\":700,\"tier\":2}" };
        Player player = Boot();
        Overlay();
        Log();
        player.currentSave.basicData.deathCount = 7;
        // The upload puts a death count of 7 on the server, which the reset must then clear.
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        EngineHost.Step(180);

        // ResetData runs as a coroutine, and 30 frames let it finish before the new boot.
        player.StartCoroutine(player.ResetData());
        EngineHost.Step(30);
        // The reboot reads the server again, so every value that was seeded or uploaded must now
        // come back as zero: deaths, potions, gold, gems and the hero's tier.
        player = Reboot();

        Assert.Equal(0, player.currentSave.basicData.deathCount);
        Assert.Equal(0, player.GetItemAmountByItemId("xp_potion_S_1"));
        Assert.Equal(0, player.bank[ItemType.gold]);
        Assert.Equal(0, player.bank[ItemType.gems]);
        Assert.Equal(0, player.heroInventory.GetHero(10001).Tier);
    }

    [Fact]
    public void OfflineLabResearchTakesTheGoldFromTheBankWithoutTheServer()
    {
        // Offline, the gold reward goes straight into the bank and the lab works without the
        // server.
        Player player = Boot(offline: true);
        researchMetaData crate = player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_crate);
        player.PickRewardPermantently(new Reward(ItemType.gold, 2000));

        UI_PropCardPanel panel = OpenCrateResearch(player);
        // The cost is parsed from the panel's own text, so the test follows whatever price the
        // panel shows.
        int cost = int.Parse(panel.researchCostText.text);
        panel.research();
        EngineHost.Step(3);

        Assert.Equal(2000 - cost, player.bank[ItemType.gold]);
        Assert.Equal(1, crate.cardLevel);
        // Offline research must not write any currency or user data to the server.
        Assert.Empty(PlayFabLocalServer.VirtualCurrency);
        Assert.Empty(PlayFabLocalServer.UserData);
    }
}

/*
 * Plays the end of a battle on the scene that BattleFlowTests builds. Each test enters a level
 * through EnterBattle and ends it, either by killing the stage's zombies with Kill or by the
 * player's death. It then steps the frame loop so the end sequence runs, presses the result page's
 * buttons, and checks the banked take, the XP, the statistics and the local server's totals. The
 * tests share the class's fields and singletons, so settings the level needs from the start (the
 * partner hero, offline mode) are made before EnterBattle. Settings held by the battle scene
 * (star-rating parameters, XP texts) can only be made after it.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A battle's end, played on the battle scene of BattleFlowTests: the stages of a level, and the
/// result page's buttons.
/// </summary>
public partial class BattleFlowTests
{
    /// <summary>
    /// Ends a zombie through the IDeath event: ExecuteEvents calls OnDeath(0, true) on each IDeath
    /// component of the object, the same path the flow tests use to kill a stage's last zombie.
    /// </summary>
    static void Kill(GameObject zombie)
    {
        ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDeath(0, true));
    }

    [Fact]
    public void ATwoStageLevelMovesOnWhenTheFirstStagesZombiesDieAndIsWonWhenTheSecondsDo()
    {
        // A normal level with two stages; both stage objects are reachable through battle.Stages
        // right after entry.
        EnterBattle(LevelMode.normal, 2);
        LevelLogic first = battle.Stages[0], second = battle.Stages[1];
        // The second stage tracks no zombie while the first stage is being played.
        Assert.Empty(second.alivedZombies);

        // Assert.Single both checks that the first stage tracks exactly one zombie and hands that
        // zombie to Kill.
        Kill(Assert.Single(first.alivedZombies));
        EngineHost.Step(450);
        // 450 frames let the first stage clear; CurrentStageId then reads 1, the index of the
        // second stage.
        Assert.Equal(1, battle.CurrentStageId);
        // On its way the ship runs into the second stage's wall.
        second.GetComponentInChildren<WallLogic>().gameObject.SendMessage("OnTriggerEnter", battle.Ship.shipStimPoint.GetComponent<Collider>());
        // Once the wall is hit the second stage starts, and the battle is back in its in-stage
        // state with no result yet.
        EngineHost.Step(450);
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);
        Assert.Equal(BattleController.Result.none, battle.CurrentBattleResult);

        Kill(Assert.Single(second.alivedZombies));
        EngineHost.Step(600);
        // Clearing the level's last stage ends the battle as a win and shows the win title.
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
        Assert.True(ui.postBattlePanel.winTitle.activeInHierarchy);
        // EnterBattle enters level point 5, so the win moves the save's farthest reached point to
        // 5.
        Assert.Equal(5, player.currentSave.mapData.farthestLevelPointId);
    }

    [Fact]
    public void TheDoubleLootVideoThenCollectBanksTheWonBattlesTakeDoubledOnceAtTheServersTotalsAndGoesBackToTheMap()
    {
        EnterBattle();
        // Both server balances start at 0 so the amounts below can be compared.
        PlayFabLocalServer.VirtualCurrency["GC"] = PlayFabLocalServer.VirtualCurrency["GM"] = 0;
        // The battle's take: 40 gold and 3 gems, which the video doubles to the 80 and 6 asserted
        // below.
        player.PickRewardInBattle(new Reward(ItemType.gold, 40));
        player.PickRewardInBattle(new Reward(ItemType.gems, 3));
        Kill(stage.alivedZombies[0]);
        EngineHost.Step(600);
        // Read again after the win, so the star rewards banked by the win itself fall into this
        // baseline and the asserts below measure only what collect adds.
        int gold = PlayFabLocalServer.VirtualCurrency["GC"], gems = PlayFabLocalServer.VirtualCurrency["GM"];
        BattleUILogic.PostBattlePanel page = ui.postBattlePanel;
        Assert.True(page.videoButton.gameObject.activeInHierarchy);

        // The video's completion doubles the take first; collect then banks it.
        page.videoButton.onClick.Invoke();
        EngineHost.Step(5);
        page.collectButton.onClick.Invoke();
        EngineHost.Step(20);
        // Server and local bank both rise by the doubled amounts, 40 x 2 = 80 gold and 3 x 2 = 6
        // gems.
        Assert.Equal(gold + 80, PlayFabLocalServer.VirtualCurrency["GC"]);
        Assert.Equal(gems + 6, PlayFabLocalServer.VirtualCurrency["GM"]);
        Assert.Equal(gold + 80, player.bank[ItemType.gold]);
        Assert.Equal(gems + 6, player.bank[ItemType.gems]);
        // The battle's coin counter is emptied once the take is banked.
        Assert.Equal(0, player.collectedCoins);
        Assert.Equal("MapCore", GlobalGameController.currentScene);
    }

    [Fact]
    public void AKilledPlayerRevivesOnceFromTheResultPageInPlaceWithTheBallBackInTheCannon()
    {
        EnterBattle();
        // Read before the ball is fired, so that after the revive the same ball can be checked
        // back on the cannon's shoot point.
        PinballGameLogic ball = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        // The ball is fired and given 60 frames to leave the cannon, so the revive has to bring it
        // back.
        cannon.AutoShoot();
        EngineHost.Step(60);
        Assert.False(cannon.HasBall);

        player.Die();
        // 200 frames carry the death through to the result page.
        EngineHost.Step(200);
        Assert.Equal(BattleController.State.battleOver, battle.CurrentBattleState);
        Assert.Equal(BattleController.Result.lose, battle.CurrentBattleResult);
        // The lose page freezes time and blocks input; the revive must undo both.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(SingleInstance<InputController>.Instance.canInput);
        BattleUILogic.PostBattlePanel page = ui.postBattlePanel;
        Assert.True(page.giveUpButton.gameObject.activeInHierarchy);

        // Reviving hides the page and resumes the stage with no result, counting one
        // death-and-revive.
        page.reviveButton.onClick.Invoke();
        EngineHost.Step(60);
        Assert.False(page.panel.activeSelf);
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);
        Assert.Equal(BattleController.Result.none, battle.CurrentBattleResult);
        Assert.Equal(1, battle.numberOfDeathsAndRevives);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SingleInstance<InputController>.Instance.canInput);
        // Right after the revive the hero is invulnerable, the ball sits on the shoot point with
        // the cannon ready, and strategy mode is off.
        Assert.True(hero.MyGameObject.GetComponent<DamagableHeroLogic>().Invulnerable);
        Assert.Same(cannon.shootPoint, ball.transform.parent);
        Assert.True(cannon.IsActivated);
        Assert.False(battle.InStrategyMode);

        // The level's one revive is used: killed again, the player can only give up.
        player.Die();
        EngineHost.Step(200);
        Assert.True(page.giveUpButton.gameObject.activeInHierarchy);
        // The revive button's own object is switched off (activeSelf), not just hidden by its
        // parent.
        Assert.False(page.reviveButton.gameObject.activeSelf);
    }

    [Fact]
    public void GivingUpASurvivalRunRecordsTheLossItsScoreAndTheSurvivalStatisticsAndGoesBackToTheMap()
    {
        // An earlier won level's XP.
        Singleton<PlayFabManager>.Instance.levelXPs = new System.Collections.Generic.Dictionary<string, int> { { "1", 70 } };
        // Survival mode makes BuildStage attach a SurvivalStage rather than a plain LevelLogic.
        EnterBattle(LevelMode.survival);
        // The hero's XP before the run, kept to show that giving up grants none.
        int xp = hero.CurXP;
        Assert.Equal(1, stage.CurrentPhase);

        // Survival has no revive: the page offers give up alone.
        player.Die();
        EngineHost.Step(200);
        BattleUILogic.PostBattlePanel page = ui.postBattlePanel;
        Assert.False(page.reviveButton.gameObject.activeSelf);
        // Giving up is what ends the run; 20 frames let the save, the statistics and the map load
        // complete.
        page.giveUpButton.onClick.Invoke();
        EngineHost.Step(20);

        Assert.Equal(BattleController.Result.lose, player.currentSave.basicData.lastBattleResult);
        // The loss is stored in the save and counted once in the player's meta info.
        Assert.Equal(1, player.metaInfo.promotion_playerLoseAmount);
        Assert.True(page.survivalCalculatedScore > 0);
        // The score the page calculated is the one posted as the survival high-score statistic.
        Assert.Equal(page.survivalCalculatedScore, PlayFabLocalServer.Statistics["Highest_Survival_Score"]);
        // Tier 1 with no phase finished, then the time bonus: 100 x 10000 + under 10000.
        Assert.Equal(100, PlayFabLocalServer.Statistics["Highest_Survival_Phase"] / 10000);
        // Giving up returns to the map and leaves the hero's XP as it was.
        Assert.Equal("MapCore", GlobalGameController.currentScene);
        Assert.Equal(xp, hero.CurXP);
    }

    [Fact]
    public void AWonLevelShowsAndGivesEachOwnHeroOfTheDeckTheLevelsXpAndKeepsItOnTheServer()
    {
        // The partner must exist before EnterBattle, which adds it to the deck after the first
        // hero; its id 2 keys its XP on the server.
        partner = new Hero("Knight");
        partner.LoadData(new HeroData { id = 2, name = "Knight", prefab = "Prefabs/Heroes/Knight", defaultBall = "fire", Element = ElementType.Fire, BaseHighLvlHealth = 100, BaseHighLvlAttack = 50, BaseHighLvlMagic = 20 });
        EnterBattle();
        // The XP a won normal level grants; it is set after EnterBattle because the star-rating
        // logic lives on the battle scene's controller.
        battle.starRatingLogic.parameters.normalXp = 40;
        // BuildBattleScene leaves the XP panel with no texts; two are given here, one per deck
        // hero in order, so the shown gains can be read.
        Text[] shown = ui.uiHeroAddXPPanel.xpTexts = new[] { Child(ui.gameObject, "XP1").AddComponent<Text>(), Child(ui.gameObject, "XP2").AddComponent<Text>() };
        int xp = hero.CurXP, partnerXp = partner.CurXP;

        Kill(stage.alivedZombies[0]);
        EngineHost.Step(600);
        Assert.Equal("+40", shown[0].text);
        Assert.Equal("+40", shown[1].text);
        // The XP is applied on collect, not on the win.
        ui.postBattlePanel.collectButton.onClick.Invoke();
        EngineHost.Step(20);

        Assert.Equal(xp + 40, hero.CurXP);
        Assert.Equal(partnerXp + 40, partner.CurXP);
        // Each hero's XP is kept on the server under its id with an _xp suffix, as JSON holding
        // the new total; ids 1 and 2 come from the two HeroData.
        Assert.Contains("\"xp\":" + (xp + 40), PlayFabLocalServer.UserData["1_xp"].Value);
        Assert.Contains("\"xp\":" + (partnerXp + 40), PlayFabLocalServer.UserData["2_xp"].Value);
    }

    [Fact]
    public void AHeroAtItsTiersLevelCapGainsNoXpFromAWonLevel()
    {
        EnterBattle();
        battle.starRatingLogic.parameters.normalXp = 40;
        // Puts the hero at the XP for its max level, which the asserts below expect to be level
        // 10.
        hero.CurXP = Hero.NextLevelXP(hero.MaxLevel);
        int xp = hero.CurXP;

        Kill(stage.alivedZombies[0]);
        EngineHost.Step(600);
        ui.postBattlePanel.collectButton.onClick.Invoke();
        EngineHost.Step(20);

        Assert.Equal(10, hero.Level);
        // Collecting a win with 40 XP on offer leaves the capped hero's XP unchanged.
        Assert.Equal(xp, hero.CurXP);
    }

    [Fact]
    public void PotionsAndAStonePickedUpInAWonBattleReachTheInventoryThePotionsDoubledByTheVideo()
    {
        EnterBattle();
        // Two potions and one stone are picked up; after the video the inventory holds 2 x 2 = 4
        // potions but still one stone.
        player.PickRewardInBattle(new Reward(ItemType.xpPotion, 2, "1", ""));
        player.PickRewardInBattle(new Reward(ItemType.soulStone, 1, "10002", ""));
        Kill(stage.alivedZombies[0]);
        EngineHost.Step(600);

        ui.postBattlePanel.videoButton.onClick.Invoke();
        EngineHost.Step(5);
        ui.postBattlePanel.collectButton.onClick.Invoke();
        EngineHost.Step(20);
        Assert.Equal(4, player.GetItemAmountByItemId("xp_potion_S_1"));
        Assert.Equal(1, player.GetItemAmountByItemId("soulstone_10002"));
        // The server inventory's remaining uses for the potion match the local count.
        Assert.Equal(4, PlayFabLocalServer.Inventory.Find(i => i.ItemId == "xp_potion_S_1").RemainingUses);
    }

    [Fact]
    public void GivingUpOfflineBanksAndCountsTheTakeOnce()
    {
        // Offline mode is set before entering, so the whole level runs offline.
        Singleton<GlobalGameController>.Instance.offlineMode = true;
        EnterBattle();
        player.PickRewardInBattle(new Reward(ItemType.gold, 20));
        // Baselines read before the death: the bank's gold and the tracked collected-gold
        // statistic.
        int gold = player.bank[ItemType.gold];
        int counted = Singleton<Statistics>.Instance.getValue(Statistics.trackedStatistic.S_Gold_Collected);

        player.Die();
        EngineHost.Step(200);
        // Giving up still banks what was picked up.
        ui.postBattlePanel.giveUpButton.onClick.Invoke();
        EngineHost.Step(20);
        // Each rises by exactly 20: the take is banked once and counted once.
        Assert.Equal(gold + 20, player.bank[ItemType.gold]);
        Assert.Equal(counted + 20, Singleton<Statistics>.Instance.getValue(Statistics.trackedStatistic.S_Gold_Collected));
    }
}

/*
 * These tests check persistence and currency paths. A PlayerSave written by PlayerSaveIO must read
 * back field-for-field. Gold given as a reward must reach both the bank and the local server's
 * balance. Quest counters must advance and complete on their bank events, and the zombie database
 * must survive a load and save byte-for-byte. Each test resets the engine world and moves the
 * working directory to the test binaries, so relative paths such as ZombieDatabase.path resolve
 * there.
 */
using System.Collections.Generic;
using System.IO;
using PlayFab;
using UnityEngine;
using Xunit;

public class DataTests
{
    public DataTests()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
    }

    [Fact]
    public void PlayerSaveWrittenByPlayerSaveIOReadsBackEqual()
    {
        PlayerSave save = new PlayerSave();
        save.mapData.farthestLevelPointId = 4;
        // GetOrAddLevelProgressData returns the entry for level 3, which is created as finished,
        // and its n is set to 2.
        save.mapData.GetOrAddLevelProgressData(3, LevelStatus.hasFinished).n = 2;
        save.heroData.heros.Add(new HeroMetaData { id = 10002, tier = 1, currentXP = 120, skills = new[] { "BallModifier_Chill@2", "", "", "" } });
        save.heroData.heroSequenceIDs[0] = 10002;
        save.skillData.ownedSkills.Add(new SkillMetaData.ProgressData { id = "BallModifier_Chill", level = 2 });
        save.tutorialData.prologueLevel = true;
        save.zombieData.knownZombies.Add(new ZombieCardMetaData("Boy", 1, false));

        PlayerSaveIO.Save(save);
        PlayerSave loaded = PlayerSaveIO.Load();
        // The file is deleted straight after loading so this save does not leak into later tests.
        PlayerSaveIO.DeleteSave();

        // Comparing the JSON of both objects checks every serialized field at once, rather than
        // each field separately.
        Assert.Equal(JsonUtility.ToJson(save), JsonUtility.ToJson(loaded));
        Assert.Equal(LevelStatus.hasFinished, loaded.mapData.GetLevelStatus(3));
        // Level 5 was never added, so reading it tests the status given to unknown level IDs.
        Assert.Equal(LevelStatus.locked, loaded.mapData.GetLevelStatus(5));
    }

    [Fact]
    public void RewardGivenToThePlayerReachesTheBankAndTheSavedBalance()
    {
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // The first step starts the singleton controller; the loop then waits up to 600 frames for
        // boot to finish.
        EngineHost.Step();
        for (int i = 0; i < 600 && !GlobalGameController.initialized; i++)
        {
            EngineHost.Step();
        }
        Player player = game.CurrentPlayer;
        int before = player.getFromBank(ItemType.gold);

        player.PickRewardPermantently(new Reward(ItemType.gold, 50));
        // The three frames let the gold change reach the local server before its balance is read.
        EngineHost.Step(3);

        Assert.Equal(before + 50, player.getFromBank(ItemType.gold));
        // The gold balance is expected to be mirrored on the server under the currency code "GC".
        Assert.Equal(before + 50, PlayFabLocalServer.VirtualCurrency["GC"]);
    }

    [Fact]
    public void QuestAdvancesOnItsCounterAndCompletesAtTheTarget()
    {
        Player player = new GameObject("player").AddComponent<Player>();
        // With a target of 2, the quest needs two separate moments where the gold balance drops to
        // zero.
        SpecialUniqueQuest quest = new SpecialUniqueQuest { id = "broke", targetAmount = 2, myType = SpecialUniqueQuest.countType.BankruptOneCurrency };
        Activity_Quest activity = new Activity_Quest { activityID = "broke", myQuest = quest };
        EventActivity ea = new EventActivity { eventID = "quests" };
        ea.activities.Add(activity);
        Singleton<ActivityPool>.Instance.activities = new List<EventActivity> { ea };
        Singleton<ActivityPool>.Instance.initialized = true;

        player.setBank(ItemType.gold, 30);
        // Going from 30 to 0 is the first bankruptcy.
        player.subFromBank(ItemType.gold, 30);
        // Progress is copied into currentAmount only by this call, so the assertions read it
        // afterwards.
        activity.updateProgress();
        Assert.Equal(1, activity.currentAmount);
        Assert.False(quest.IsComplete);

        player.setBank(ItemType.gold, 5);
        // Going from 5 to 1 does not count. Only the next step, from 1 to 0, is expected to make
        // the count 2.
        player.subFromBank(ItemType.gold, 4);
        player.subFromBank(ItemType.gold, 1);
        activity.updateProgress();
        Assert.Equal(2, activity.currentAmount);
        Assert.True(quest.IsComplete);
    }

    [Fact]
    public void LuckyDigitsCountOnlyWithFourSameDigits()
    {
        Player player = new GameObject("player").AddComponent<Player>();
        SpecialUniqueQuest quest = new SpecialUniqueQuest { id = "lucky", targetAmount = 1, myType = SpecialUniqueQuest.countType.LuckyDigitOneCurrency };
        EventActivity ea = new EventActivity { eventID = "quests" };
        ea.activities.Add(new Activity_Quest { activityID = "lucky", myQuest = quest });
        Singleton<ActivityPool>.Instance.activities = new List<EventActivity> { ea };
        Singleton<ActivityPool>.Instance.initialized = true;

        // The balance now holds 777, which has only three equal digits, so the quest must stay
        // incomplete.
        player.addToBank(ItemType.gems, 777);
        Assert.False(quest.IsComplete);
        // Adding 7000 brings the balance to 7777, four equal digits, which completes the quest
        // with its target of 1.
        player.addToBank(ItemType.gems, 7000);
        Assert.True(quest.IsComplete);
    }

    [Fact]
    public void ZombieMakerLoadsTheShippedDatabaseAndSavesItBackUnchanged()
    {
        // The shipped file is read before any load or save so its exact text can be compared
        // afterwards.
        string shipped = File.ReadAllText(ZombieDatabase.path);
        ZombieMaker maker = new GameObject("maker").AddComponent<ZombieMaker>();

        maker.LoadDatabase();
        maker.SaveDatabase();

        // The shipped database holds four zombies, and writing them back must reproduce the file
        // exactly.
        Assert.Equal(4, maker.zombies.Count);
        Assert.Equal(shipped, File.ReadAllText(ZombieDatabase.path));
    }
}

using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// The order matters: the static world is reset and touches are cleared before the save file is
    /// deleted, so a boot in the test cannot read a player left behind by an earlier test.
    /// </summary>
    public BootTests()
    {
        EngineHost.Reset();
        Input.SetTouches();
        PlayerSaveIO.DeleteSave();
    }

    /// <summary>
    /// Starts the boot as the example does and steps until it reaches the map.
    /// </summary>
    static GlobalGameController Boot(bool offline)
    {
        GlobalGameController controller = new GameObject("GlobalGameController").AddComponent<GlobalGameController>();
        controller.offlineMode = offline;
        // The loop stops only once the static initialized flag is set and the current scene is the
        // map. The 600-frame cap means a boot that never finishes makes the assertions fail
        // instead of hanging the run.
        for (int i = 0; i < 600 && !(GlobalGameController.initialized && GlobalGameController.currentScene == "MapCore"); i++)
        {
            EngineHost.Step();
        }
        return controller;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BootLoadsPlayerAndBankAndReachesMap(bool offline)
    {
        List<string> loads = new List<string>();
        System.Action<string> onStart = s => loads.Add("start " + s);
        System.Action<string> onFinish = s => loads.Add("finish " + s);
        // These are static events, so they outlive the test. The finally block removes the
        // handlers so later boots do not keep writing into this list.
        GlobalGameController.OnLoadSceneStart += onStart;
        GlobalGameController.OnLoadSceneFinished += onFinish;
        try
        {
            GlobalGameController controller = Boot(offline);

            Assert.Equal("MapCore", GlobalGameController.currentScene);
            // One start and one finish for the map, and nothing else, means boot loads exactly one
            // scene through these events.
            Assert.Equal(new[] { "start MapCore", "finish MapCore" }, loads);
            Player player = controller.CurrentPlayer;
            Assert.NotNull(player.currentSave);
            // Offline the vitality balance is expected to be 5; online it is expected to equal the
            // global setting's MAX_VITALITY.
            Assert.Equal(offline ? 5 : controller.CurrentGlobalSetting.MAX_VITALITY, player.bank[ItemType.vitality]);
            Assert.True(player.bank.ContainsKey(ItemType.gold));
            Assert.NotNull(player.heroInventory.GetHero(10001));
            Assert.Equal(!offline, Singleton<PlayFabManager>.Instance.isLoggedIn);
        }
        finally
        {
            GlobalGameController.OnLoadSceneStart -= onStart;
            GlobalGameController.OnLoadSceneFinished -= onFinish;
        }
    }

    [Fact]
    public void SecondBootReadsBackTheSavedPlayer()
    {
        Player player = Boot(true).CurrentPlayer;
        string savedId = player.metaInfo.savedID;
        Assert.False(string.IsNullOrEmpty(savedId));
        player.currentSave.basicData.deathCount = 7;
        // The death count is written to the save file here so the second boot has a changed value
        // to read back.
        player.SaveData();

        // The save file is not deleted here, unlike in the constructor, so the second boot is
        // expected to find it, with the same saved ID and the death count of 7.
        EngineHost.Reset();
        player = Boot(true).CurrentPlayer;
        Assert.Equal(savedId, player.metaInfo.savedID);
        Assert.Equal(7, player.currentSave.basicData.deathCount);
    }

    [Fact]
    public void SaveUploadedOnlineComesBackOnTheNextSignIn()
    {
        Player player = Boot(false).CurrentPlayer;
        player.currentSave.basicData.deathCount = 7;
        player.currentSave.questBasic.savedActivities.Add(new EventActivityMetaData());
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        // The 300 frames give the upload time to reach the local server before the world is reset.
        EngineHost.Step(300);

        EngineHost.Reset();
        PlayerSave save = Boot(false).CurrentPlayer.currentSave;
        Assert.Equal(7, save.basicData.deathCount);
        // The added activity has no event ID, so finding an entry with a null eventID shows that
        // it came back through the server.
        Assert.Contains(save.questBasic.savedActivities, saved => saved.eventID == null);
    }

    [Fact]
    public void TouchOnLeftHalfPressesLeftFlipperButNotInTheBottomBand()
    {
        InputController input = new GameObject("input").AddComponent<InputController>();
        // With YTouchBlack set, the touch at y = 100 is expected to count as holding but not as a
        // left press.
        input.YTouchBlack = 0.1f;

        Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(100, 100), phase = TouchPhase.Began });
        EngineHost.Step();
        Assert.False(input.IsPressingLeft);
        Assert.True(input.IsHoldingDown);

        // The same finger moves to half the screen height, which is expected to register as a left
        // press starting in this frame.
        Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(100, Screen.height / 2f), phase = TouchPhase.Moved });
        EngineHost.Step();
        Assert.True(input.IsPressingLeftDown);
        Assert.False(input.IsPressingRight);

        // Turning input off while the finger is still down is expected to release the left flipper
        // and end holding.
        input.canInput = false;
        EngineHost.Step();
        Assert.True(input.IsPressingLeftUp);
        Assert.False(input.IsHolding);
    }

    [Fact]
    public void TextsAreLookedUpByFieldAndByKey()
    {
        TextDatabase texts = Singleton<TextDatabase>.Instance;
        // The field on uielementData and the dictionary entry under the same name are expected to
        // hold the same text.
        Assert.Equal(texts.uielementData.maxed, texts.uielementDict["maxed"]);
        Assert.False(string.IsNullOrEmpty(texts.uielementDict["gold_n"]));
        Assert.Equal("enUS_Name", texts.Key_ItemName);
    }
}

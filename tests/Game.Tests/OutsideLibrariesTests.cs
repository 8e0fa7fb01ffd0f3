/*
 * Exercises game code built on outside libraries: saving and reloading the activity database as
 * JSON, a floating motion driven by engine steps, a real-money purchase through Unity Purchasing,
 * and a PlayFab sign-in against a local server. The constructor calls EngineHost.Reset before each
 * test, so engine objects and singletons from an earlier test do not carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class OutsideLibrariesTests
{
    public OutsideLibrariesTests()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void ActivityMakerReadsBackTheDatabaseItSaved()
    {
        const string path = "Assets/Resources/Data/Activities/CN_ActivityDatabase.json";
        // The save writes to this path and the test reads the file back, so its folder must exist
        // before SaveActivityDatabase runs.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var maker = new GameObject().AddComponent<ActivityMaker>();
        maker.setCNPath();
        var ea = new EventActivity { eventID = "summer", Mo = 1, startDate = new customDate(2020, 5, 6, 7), multiLang_name = new List<multiLanguageString> { new multiLanguageString(Language.enUS, "Summer") } };
        ea.activities.Add(new Activity_Progress { activityID = "stars", myType = Activity_Progress.progressType.starCount, param0 = "p", currentAmount = 3 });
        ea.activities.Add(new Activity_AttributeGlobalBonus { bonuses = { new Activity_AttributeGlobalBonus.Activity_GlobalValue(globalMultiplier.GemDropRate, 0.5f) } });
        maker.activityList = new List<EventActivity> { ea };
        maker.SaveActivityDatabase();
        string saved = File.ReadAllText(path);

        // Clearing the list means every value asserted below can only have come from
        // LoadActivityDatabase reading the file.
        maker.activityList = null;
        maker.LoadActivityDatabase();

        EventActivity back = maker.activityList[0];
        Assert.Equal("Summer", back.getName(Language.enUS));
        Assert.Equal(0, back.startDate.CompareTo(ea.startDate));
        var progress = Assert.IsType<Activity_Progress>(back.activities[0]);
        Assert.Equal(Activity_Progress.progressType.starCount, progress.myType);
        Assert.Equal(3, progress.currentAmount);
        Assert.Equal(globalMultiplier.GemDropRate, Assert.IsType<Activity_AttributeGlobalBonus>(back.activities[1]).bonuses[0].myMultiplierType);
        // Saving the loaded list again and comparing the text with the first save shows the round
        // trip lost nothing that the save writes.
        maker.SaveActivityDatabase();
        Assert.Equal(saved, File.ReadAllText(path));
    }

    [Fact]
    public void FloatUpAndDownReachesItsTargetThenTurnsBack()
    {
        var go = new GameObject();
        // The object stays inactive while the component is added and configured, so both variances
        // are already zero when it becomes active.
        go.SetActive(false);
        var floater = go.AddComponent<FloatUpAndDown>();
        floater.timeVariance = 0f;
        floater.distanceVariance = 0f;
        go.SetActive(true);

        float top = 0f;
        for (int i = 0; i < 70; i++)
        {
            EngineHost.Step();
            top = Mathf.Max(top, go.transform.position.y);
        }

        // After 70 steps the highest point seen must be 10 to three decimals, and the final height
        // between 8 and 9.5, so the object has passed its peak and is on the way back down.
        Assert.Equal(10f, top, 3);
        Assert.InRange(go.transform.position.y, 8f, 9.5f);
    }

    [Fact]
    public void PurchaserRealMoneyPurchaseIsRefused()
    {
        // The product needs a price so initialisation can list it; the buy is still expected to
        // fail.
        UnityPurchasing.Prices["starter_pack"] = 4.99m;
        string failure = null, bought = null;
        Action<string> onFail = reason => failure = reason, onBought = id => bought = id;
        // These callbacks are static events, so the finally block removes the handlers to keep
        // them out of later tests.
        Purchaser.onPurchaserFailCallback += onFail;
        Purchaser.onPurchaserCallback += onBought;
        try
        {
            Purchaser purchaser = Singleton<Purchaser>.Instance;
            purchaser.addProduct("starter_pack", ProductType.Consumable);
            bool initialised = false;
            purchaser.InitPurchaser(ok => initialised = ok);
            purchaser.BuyRealMoneyItem("starter_pack");
            Assert.True(initialised);
        }
        finally
        {
            Purchaser.onPurchaserFailCallback -= onFail;
            Purchaser.onPurchaserCallback -= onBought;
        }

        // Initialisation succeeds, but the purchase must report PaymentDeclined and never reach
        // the success callback.
        Assert.Equal(PurchaseFailureReason.PaymentDeclined.ToString(), failure);
        Assert.Null(bought);
    }

    [Fact]
    public void SignInAnswersWithWhatTheServerHolds()
    {
        PlayFabLocalServer.Reset();
        PlayFabLocalServer.TitleData[PlayFabManager.titleKey_activity] = "events";
        PlayFabLocalServer.UserData["basic"] = new UserDataRecord { Value = "{}" };
        PlayFabLocalServer.Catalog = new List<CatalogItem> { new CatalogItem { ItemId = "vitality", CustomData = "{\"type\":\"vitality\"}" } };
        PlayFabManager playFab = Singleton<PlayFabManager>.Instance;

        playFab.Login(new PlayerMetaInfo());
        // Right after Login there is no id yet, so the sign-in only completes during the steps
        // that follow.
        Assert.Null(playFab.PlayFabId);
        EngineHost.Step(3);

        Assert.True(playFab.isLoggedIn);
        Assert.NotNull(playFab.PlayFabId);
        Assert.Equal("events", playFab.playfabTitleData[PlayFabManager.titleKey_activity]);
        Assert.Equal("{}", playFab.combinedPlayerInfo.UserData["basic"].Value);
        Assert.Equal("vitality", playFab.miscItemData.energyPanelVitalityItem.ItemId);
    }
}

/*
 * Holds the live list of events with their activities, loads their definitions from PlayFab title
 * data or the bundled configuration, and keeps their progress in step with the player save. Init
 * waits for title data or offline mode, parses the database, then runs a first updateActivities
 * pass. A coroutine then waits for server time and the save, copies saved amounts and claimed
 * tiers onto the activities, reruns updateActivities and sets initialized. savePlayerActivityData
 * writes progress back, and serverClaimQuest sends a claim to cloud script and undoes an early
 * claimed-tier mark when it fails. EventActivity decides whether an event is active by server
 * time, date range and weekday, and customDate compares those hour-resolution dates.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PlayFab;
using PlayFab.ClientModels;
using FullSerializer;

public class ActivityPool : Singleton<ActivityPool> {
    /// <summary>
    /// Stays false until the coroutine has copied the save; the static bonus totals return 0 until
    /// then.
    /// </summary>
    public bool initialized = false;
    protected ActivityPool() {; }

    public ActivityDatabase activityDatabase;
    public List<EventActivity> activities = new List<EventActivity>();

    /// <summary>
    /// Gates updateActivities, which does nothing while this is false.
    /// </summary>
    public bool canUpdateActivities;

    public IEnumerator Init() {
        // Continues once offline mode is on or PlayFab title data has at least one entry.
        yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.offlineMode || Singleton<PlayFabManager>.Instance.playfabTitleData.Count > 0);

        LoadActivityDatabase();
        // Without a database the list is left empty, so the loops elsewhere run over nothing.
        if (activityDatabase != null) {
            activities = activityDatabase.pool;
        }
        else {
            activities = new List<EventActivity>();
        }

        transform.position = Vector3.one * 999;

        // Loaded activities may reach the save from now on. The first pass can only add or align
        // events. A second pass runs once server time and the save are ready.
        canUpdateActivities = true;
        updateActivities();

        StartCoroutine(loadActivityCoroutine());
    }

    private IEnumerator loadActivityCoroutine() {
        // Polls every frame while the Seconds component of the server time is 0 or no save is
        // loaded.
        while (Singleton<PlayFabManager>.Instance.currentServerTime.Seconds == 0 || Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave == null) {
            yield return null;
        }

        Debug.Log("<color=cyan>[Activities]</color>:Server time is not zero and playersave is not null. Load Activities!");
        removePlayerInactiveEventData();
        loadPlayerActivityData();

        updateActivities();

        initialized = true;
    }

    public void removePlayerInactiveEventData() {
    }

    /// <summary>
    /// set the local ActivityDatabase's claimed and stored data for each subactivity based on the values in the player save
    /// </summary>
    public void loadPlayerActivityData() {
        removePlayerInactiveEventData();

        foreach(EventActivity ea in activities) {
            foreach(Activity act in ea.activities) {
                foreach (EventActivityMetaData ead in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities) {
                    // Adds save entries for activities that are in the current definitions but not
                    // yet in an already-saved event. Like the EventActivityMetaData constructor,
                    // this pass skips Activity_PassiveBonus.
                    if(ead.eventID == ea.eventID && !(act is Activity_PassiveBonus) && ead.amdList.FindIndex(amd => amd.activityID == act.activityID) < 0) {
                        // The new entry copies the activity's current amount and shares its
                        // ClaimedRewards list.
                        ead.amdList.Add(new ActivityMetaData(act));
                    }
                }
            }
        }

        // Runs after the pass above, so every defined activity of a saved event, passive bonuses
        // aside, has an entry to copy from.
        foreach (EventActivityMetaData ead in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities) {
            foreach (ActivityMetaData amd in ead.amdList) {
                foreach (EventActivity ea in activities) {
                    foreach (Activity act in ea.activities) {
                        // Matches on eventID and activityID together, since activity IDs are
                        // compared only within one event.
                        if (ead.eventID == ea.eventID && amd.activityID == act.activityID) {
                            //Must be a player action in order for it to have "ClaimedRewards"
                            if (act is Activity_PlayerAction) {
                                (act as Activity_PlayerAction).ClaimedRewards = amd.claimedTierRewards;
                                (act as Activity_PlayerAction).currentAmount = amd.storedAmount;
                            }
                            // For progress types, the stored amount just copied is replaced at
                            // once by a value recomputed from the current state.
                            if (act is Activity_Progress) {
                                (act as Activity_Progress).updateProgress();
                            }
                            // Quests keep their own counter, so the stored amount is pushed into
                            // the quest as well as into currentAmount.
                            if (act is Activity_Quest) {
                                (act as Activity_Quest).myQuest.setProgressInteger(amd.storedAmount);
                            }
                            if (act is Activity_Collection_Costume) {
                                (act as Activity_Collection_Costume).updateProgress();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Save the current ActivityDatabase subactivity's ClaimedRewards and StoredAmount to the playerSave based on the current active events
    /// </summary>
    public void savePlayerActivityData() {
        // Events missing from the save are added with their activities' current amounts; events
        // already saved are refreshed and written back.
        foreach (EventActivity ea in activities) {
            //event doesn't exist in player save, add it
            if (!isEventInPlayerSave(ea)) {
                addEventToPlayerSave(ea);
            } else {
                foreach (Activity act in ea.activities) {
                    foreach (EventActivityMetaData ead in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities) {
                        foreach (ActivityMetaData amd in ead.amdList) {
                            if (ead.eventID == ea.eventID && act.activityID == amd.activityID) {
                                //Must be a player action in order for it to have claimed rewards
                                if (act is Activity_PlayerAction) {
                                    //Activity_Progress needs to be updated
                                    if (act is Activity_Progress) {
                                        (act as Activity_Progress).updateProgress();
                                    }

                                    if (act is Activity_Quest) {
                                        (act as Activity_Quest).updateProgress();
                                    }

                                    if (act is Activity_Collection_Costume) {
                                        (act as Activity_Collection_Costume).updateProgress();
                                    }

                                    // Assigns the activity's list itself, so the two keep sharing
                                    // it.
                                    amd.claimedTierRewards = (act as Activity_PlayerAction).ClaimedRewards;
                                    if (!ead.complete) {
                                        // An activity is complete once it has as many claimed
                                        // indexes as tiers, e.g. 3 tiers with claimed {0,1,2}; an
                                        // activity with no tiers completes at once, since 0 >= 0.
                                        if (amd.claimedTierRewards.Count >= (act as Activity_PlayerAction).myRewards.Count) {
                                            amd.complete = true;
                                        }

                                        // Runs after the current entry may have been marked, so
                                        // the last activity to finish also completes its event in
                                        // the same call. Once the event is complete, neither flag
                                        // is changed again.
                                        if (ead.amdList.Find(amdd => amdd.complete == false) == null) {
                                            ead.complete = true;
                                        }
                                    }
                                    // Stored for every player action, whether or not the event is
                                    // complete.
                                    amd.storedAmount = (act as Activity_PlayerAction).currentAmount;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Add an EventActivity to the playersave
    /// </summary>
    /// <param name="ea"></param>
    public void addEventToPlayerSave(EventActivity ea) {
        // Events without a duration are saved only while active, so an inactive one is retried on
        // later passes.
        if (ea.eventDuration <= 0) {
            if (ea.isEventActive) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Add(new EventActivityMetaData(ea));
            }
        } else {
            // Duration events get start and end dates from the saved last server time before the
            // active check, so their window begins when they are first saved.
            ea.activateDurationEvent();

            if (ea.isEventActive) {
                EventActivityMetaData newMeta = new EventActivityMetaData(ea);
                if (ea.newPlayerEventFlag) {
                    newMeta.canBeRemoved = false;
                }
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Add(newMeta);
            }
        }
    }

    /// <summary>
    /// Check if an event is in the playersave
    /// </summary>
    /// <param name="ea"></param>
    public bool isEventInPlayerSave(EventActivity ea) {
        // Matches on eventID alone.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Find(sa => sa.eventID == ea.eventID) != null) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Update ActivityDatabase's local stored data of events from the playersave if the event is active
    /// </summary>
    public void updateActivities() {
        if (canUpdateActivities) {
            //update the times for all the events that the player save exposes;
            foreach (EventActivity ea in activities) {
                //The event doesn't exist in player save, add it
                if (!isEventInPlayerSave(ea)) {
                    addEventToPlayerSave(ea);
                } else {
                    //The event has to be overriden for variance
                    if (ea.overridePlayerSave) {
                        // With overridePlayerSave, the definition's endDate is written into the
                        // save; without it, the save's endDate replaces the definition's, which is
                        // how a duration event keeps the dates it got when first saved. The
                        // indexed lookup finds the first event with this eventID, which is ea
                        // unless IDs repeat.
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Find(sa => sa.eventID == ea.eventID).endDate = activities[activities.FindIndex(eac => eac.eventID == ea.eventID)].endDate;
                    }
                    //it does exist, the save is always the authority
                    else {
                        activities[activities.FindIndex(eac => eac.eventID == ea.eventID)].endDate = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Find(sa => sa.eventID == ea.eventID).endDate;
                    }
                }
            }
        }
    }

    //========================================================
    // Summary: Parses the given string (from playfab servers)
    //      and returns a list of json strings where each
    //      string is a json string of an Activity
    //========================================================
    public List<string> parseActivityDatabase(string inputString) {
        List<string> parsedString = new List<string>();

        // Null or empty input gives an empty list, which LoadActivityDatabase turns into an empty
        // pool.
        if (string.IsNullOrEmpty(inputString)) {
            return parsedString;
        }

        //Data comes in weird format, need to dump just the text of the list
        int start = inputString.IndexOf('[');
        int end = inputString.LastIndexOf(']');
        // Keeps the text after the first [ up to and including the last ], so {"Data":[{..},{..}]}
        // becomes {..},{..}].
        inputString = inputString.Substring((start + 1), end-start);

        //Building a full list of the event json stream
        start = -1; end = -1;
        // Tracks brace depth so that each top-level object becomes one string with its nested
        // objects inside it: {a},{b{c}} yields {a} and {b{c}}.
        int depth = 0;
        for (int i = 0; i < inputString.Length; i++) {
            if (inputString[i] == '{') {
                if (depth == 0) {
                    start = i;
                }
                depth++;
            }
            if(inputString[i] == '}') {
                depth--;
                if (depth == 0) {
                    end = i;
                }
            }

            // An entry is cut when an opening at depth 0 has met its matching close; resetting
            // both markers to -1 readies the scan for the next one.
            if(start >= 0 && end >= 0) {
                parsedString.Add(inputString.Substring(start, end-start+1));
                start = -1; end = -1;
            }
        }

        return parsedString;
    }

    /// <summary>
    /// Loads the Activity Database from Playfab servers
    /// </summary>
    public void LoadActivityDatabase() {
        string activityData;
        // without the server's copy, the database shipped in the configuration is read
        if (!Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(PlayFabManager.titleKey_activity, out activityData))
            activityData = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("activity");

        List<string> parsedData = parseActivityDatabase(activityData);

		activityDatabase = new ActivityDatabase ();
		// Each event is deserialized on its own, so one that fails is logged and skipped while the
		// others still load.
		for (int i = 0; i < parsedData.Count; i++)
		{
			object activityObject = null;
			try 
			{
				fsData inputData = fsJsonParser.Parse(parsedData[i]);
				fsSerializer serializer = new fsSerializer();

				serializer.TryDeserialize(inputData, typeof(EventActivity), ref activityObject).AssertSuccessWithoutWarnings();
				activityDatabase.pool.Add(activityObject as EventActivity);
			}
			catch (Exception e) {
				Debug.LogError ("Activity Database most likely was unable to be loaded from playfab server, if running directly from scene, ignore this error, Also may be the cause of a new event, pull latest commit to make sure: Error:" + e.Message);
				Debug.LogError ("Failed to parse the following string value:"+parsedData[i]);
			}
		}

        // The database was created just above, so in practice this logs when no event parsed.
        if (activityDatabase == null || activityDatabase.pool.Count == 0) {
            Debug.LogError("Failed to load Activity Database from Playfab server");
        }
    }

    public void SaveActivityDatabase() {
        if (activityDatabase == null) {
            return;
        }

        // Writes the current database through XMLIO to the static ActivityDatabase.path.
        XMLIO.Export<ActivityDatabase>(activityDatabase, ActivityDatabase.path);
    }

    /// <summary>
    /// Sums numberClaimableSubEvents over every event; inactive or completed events add 0.
    /// </summary>
    public int numberClaimableEvents() {
        int counter = 0;
        foreach(EventActivity ea in activities) {
            counter += ea.numberClaimableSubEvents();
        }
        return counter;
    }

    public void serverClaimQuest(string[] i_vcCodes , int[] i_vcAmounts , string[] i_itemIds , int[] i_itemAmounts , string questBasicJSON , Activity_PlayerAction cachedAPA , int cachedIndex , List<combinedReward> combinedRewards) {
        // Bundles the currency codes, currency amounts, item IDs, item amounts and quest JSON into
        // one argument for the claimEventSafe cloud function.
        un<string[], int[], string[], int[], string> arg = new un<string[], int[], string[], int[], string>(i_vcCodes, i_vcAmounts, i_itemIds, i_itemAmounts, questBasicJSON);

        ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest {
            FunctionName = "claimEventSafe",
            FunctionParameter = CustomMethods.DecorateRequestParameter(arg),
            GeneratePlayStreamEvent = true,
        };

        // The loading panel is shown before the request; the success and error paths below hide
        // it, except the code 1 branch, which returns first.
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, (result) => {
            CloudScriptCustomResponse resnew = JsonUtility.FromJson<CloudScriptCustomResponse>(result.FunctionResult.ToString());
            // Code 1 sets forcingQuit and shows an internet error with a restart message instead
            // of presenting rewards.
            if (resnew.code == 1) {
                Singleton<GlobalGameController>.Instance.forcingQuit = true;
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_internet + Singleton<TextDatabase>.Instance.uielementData.restartGame);
                return;
            }

            SingleInstance<MapCanvas>.Instance.UIArkPanel.recountEventNoticeDots();

            if (SingleInstance<UI_RewardPanel>.Instance != null) {
                foreach (combinedReward t in combinedRewards) {
                    // questScore rewards are not added to the reward panel.
                    if (t.myReward.myRewardType != ItemType.questScore) {
                        SingleInstance<UI_RewardPanel>.Instance.addList(t.myReward , t.random);
                    }
                }
                SingleInstance<UI_RewardPanel>.Instance.showPanel();
            }

            UI_EventPanel_TieredRewardPanel.eventCallback();

            Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
            Singleton<PlayFabManager>.Instance.getCurrentUserInventory(null);
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        } , (error) => {
            //Need to remove the optimistic update, must remove from cache and save data since this failed
            if(cachedAPA != null) {
                // cachedIndex is removed as a value from ClaimedRewards, undoing the tier mark
                // made before the request; because the save entry shares that list, the mark
                // leaves the save too.
                cachedAPA.ClaimedRewards.Remove(cachedIndex);
            }

            // Resynchronises end dates and writes progress back so the save matches the
            // rolled-back state.
            Singleton<ActivityPool>.Instance.updateActivities();
            Singleton<ActivityPool>.Instance.savePlayerActivityData();
            SingleInstance<MapCanvas>.Instance.UIArkPanel.recountEventNoticeDots();
            UI_EventPanel_TieredRewardPanel.eventCallback();
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();

            Debug.LogError(error.ErrorMessage);
        });
    }
}

[Serializable]
public class EventActivity {
    [Header("Event Stuff")]
    public string eventActivityName;
    public List<multiLanguageString> multiLang_name;

    public string eventActivityDescription;
    public List<multiLanguageString> multiLang_desc;

    public string eventID;
    public string iconPath;
    /// <summary>
    /// When false, isEventActive returns false whatever the dates.
    /// </summary>
    public bool enabled = true;

    //This is filled from playfab by translating all the other stuff in this class to json and sending it to activity.cs
    [HideInInspector] public List<Activity> activities = new List<Activity>();

    [Header("Special Flags")]
    public bool overridePlayerSave;
    public bool newPlayerEventFlag;
    /// <summary>
    /// Lets isComplete report true once every saved activity of the event is complete.
    /// </summary>
    public bool disappearsOnCompletion;
    public bool displayTimeRemaining;

    [Header("Day Of Week")]
    public int Mo;
    public int Tu;
    public int We;
    public int Th;
    public int Fr;
    public int Sa;
    public int Su;

    [Header("Event Time Period")]
    public customDate startDate = new customDate(1970, 1, 1, 00);
    public customDate endDate = new customDate(9999, 1, 1, 00);
    /// <summary>
    /// Length in hours for events dated from when they are first saved; any value of 0 or less
    /// keeps the fixed dates.
    /// </summary>
    public float eventDuration = -1;

    /// <summary>
    /// If the eventDuration variable is > 0, then we need to dynamically update the start and end dates of the event.
    /// This is critical for non-overriding events where their start and end dates are static.
    /// </summary>
    public void activateDurationEvent() {
        if (eventDuration > 0) {
            //First need to grab the server time to generate start and end dates
            DateTime localTime = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastServerTimeSeconds);
            customDate newStartDate = new customDate(localTime.Year, localTime.Month, localTime.Day, localTime.Hour);

            //Next add the duration time to the local time to get the endDate
            localTime += new TimeSpan((int)Mathf.Floor(eventDuration), (int)((eventDuration % 1) * 60), 0);
            customDate newEndDate = new customDate(localTime.Year, localTime.Month, localTime.Day, localTime.Hour);

            //Activate the event to those dates
            startDate = newStartDate;
            endDate = newEndDate;
        } else {
            Debug.LogError("Event Duration is less than or equal to 0. Change to a positive value");
        }
    }

    /// <summary>
    /// Checks if the event is active based on the current server time
    /// </summary>
    public bool isEventActive {
        get {
            if(!enabled) {
                return false;
            }

            // Server time is a span from the Unix epoch, truncated to the hour for comparison.
            System.DateTime localTime = new System.DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
            customDate playerDate = new customDate(localTime.Year, localTime.Month, localTime.Day, localTime.Hour);
            // Both ends are inclusive at hour resolution: with an endDate hour of 18, the event is
            // still active at 18:59.
            if (startDate.CompareTo(playerDate) <= 0 && endDate.CompareTo(playerDate) >= 0) {
                // Example: with only Sa and Su set to 1 and today a Monday inside the range, the
                // result is false.
                if (Mo == 1 || Tu == 1 || We == 1 || Th == 1 || Fr == 1 || Sa == 1 || Su == 1) {
                    if ((localTime.DayOfWeek == DayOfWeek.Monday && Mo == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Tuesday && Tu == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Wednesday && We == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Thursday && Th == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Friday && Fr == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Saturday && Sa == 1) ||
                        (localTime.DayOfWeek == DayOfWeek.Sunday && Su == 1)) {

                        return true;
                    }

                    return false;
                } else {
                    return true;
                }
            }

            return false;
        }
    }

    public bool isComplete() {
        if (disappearsOnCompletion) {
            // With no saved entry for this event, or one with no activities, nothing incomplete is
            // found and the result is true.
            foreach(EventActivityMetaData ead in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities) {
                if(ead.eventID == eventID) {
                    foreach(ActivityMetaData amd in ead.amdList) {
                        if (!amd.complete) {
                            return false;
                        }
                    }
                }
            }

            //All activities in this event have been marked complete and can no longer display
            return true;
        }

        return false;
    }

    public static bool hasEnded(customDate EndDate) {
        System.DateTime localTime = new System.DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
        customDate playerDate = new customDate(localTime.Year, localTime.Month, localTime.Day, localTime.Hour);

        if (EndDate.CompareTo(playerDate) < 0) {
            return true;
        }

        return false;
    }

    public float timeRemaining() {
        System.DateTime localTime = new System.DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
        // The end is taken at minute 0 of endDate's hour, so this reaches 0 up to an hour before
        // isEventActive turns false.
        System.DateTime eventEndTime = new System.DateTime(endDate.year, endDate.month, endDate.day, endDate.hour, 0, 0);

        float timeRemaining = (float)(eventEndTime - localTime).TotalSeconds;
        // Negative spans are reported as 0.
        if (timeRemaining > 0) {
            return timeRemaining;
        }

        return 0;
    }

    public int numberClaimableSubEvents() {
        int counter = 0;

        // Inactive or completed events report nothing claimable.
        if (!isEventActive || isComplete()) {
            return 0;
        }

        foreach (Activity act in activities) {
            if (act is Activity_PlayerAction) {
                Activity_PlayerAction apa = (act as Activity_PlayerAction);
                int i = 0;
                foreach(tieredActivityReward tar in apa.myRewards) {
                    // Tier i counts when it is unclaimed and reached: tiers needing 5, 10 and 20,
                    // with currentAmount 12 and claimed {0}, count 1.
                    if (!apa.ClaimedRewards.Contains(i) && apa.currentAmount >= tar.neededAmount) {
                        counter++;
                    }

                    i++;
                }
            }
        }

        return counter;
    }

    /// <summary>
    /// Tests against T over every event, active or not.
    /// </summary>
    public static List<Activity> getAllActivitiesOfType<T>() {
        List<Activity> validActivities = new List<Activity>();
        foreach (EventActivity ea in Singleton<ActivityPool>.Instance.activities) {
            foreach (Activity act in ea.activities) {
                if(act is T) {
                    validActivities.Add(act);
                }
            }
        }
        return validActivities;
    }

    public static void applyCharacterAttributeBonuses(Character character) {
        // Distinct: several names of the enum stand for one attribute, which takes its bonus once
        foreach (CharacterAttributeName names in Enum.GetValues(typeof(CharacterAttributeName)).Cast<CharacterAttributeName>().Distinct()) {
            if (character.GetAttribute((int)names) != null) {
                CustomAttribute targetAttribute = character.GetAttribute((int)names);
                if(targetAttribute != null) {
                    // Each attribute gets a multiplier of 1 plus the summed active bonuses, e.g.
                    // bonuses of 0.2 and 0.3 give x1.5; with none it is x1.
                    targetAttribute.AddModifier(new AttributeModifier(1+totalCharacterAttributeBonus(names), AttributeModifierAlgorithmType.LinearMultiplication));
                }
            }
        }
    }

    //Summary:
    //  Iterate over all global multiplier bonuses in the events
    //  for every bonus with the type mult, add the multiplier
    //  to the var amount, returning the amount at the end
    public static float totalGlobalMultiplierBonus(globalMultiplier mult) {
        // Returns 0 before initialization, that is, before saved progress has been loaded.
        if(!Singleton<ActivityPool>.Instance.initialized) {
            return 0;
        }

        float amount       = 0.0f;
        foreach (EventActivity ea in Singleton<ActivityPool>.Instance.activities) {
            if (ea.isEventActive) {
                foreach (Activity act in ea.activities) {
                    if (act is Activity_AttributeGlobalBonus) {
                        // Find takes only the first entry of this type in each activity, so
                        // duplicates within one activity do not stack, while separate activities
                        // and events do.
                        Activity_AttributeGlobalBonus.Activity_GlobalValue atv = (act as Activity_AttributeGlobalBonus).bonuses.Find(val => val.myMultiplierType == mult);
                        if (atv != null) {
                            amount += atv.myMultiplier;
                        }
                    }
                }
            }
        }

        return amount;
    }

    //Summary:
    //  Iterate over all atrribute bonuses in the events
    //  for every bonus with the type attr, write the amount
    //  out to the var amount, returning the amount at the end
    public static float totalCharacterAttributeBonus(CharacterAttributeName attr) {
        if (!Singleton<ActivityPool>.Instance.initialized) {
            return 0;
        }

        float amount = 0.0f;
        foreach (EventActivity ea in Singleton<ActivityPool>.Instance.activities) {
            if (ea.isEventActive) {
                foreach (Activity act in ea.activities) {
                    if (act is Activity_AttributeBonus) {
                        // As with the global totals, only the first matching entry per activity
                        // counts.
                        Activity_AttributeBonus.Activity_AttrValue atv = (act as Activity_AttributeBonus).bonuses.Find(val => val.myAttribute == attr);
                        if (atv != null) {
                            amount += atv.myValue;
                        }
                    }
                }
            }
        }

        return amount;
    }

    public string getName(Language inputLang) {
        // Lookup order: the requested language, then enUS, then the plain eventActivityName.
        if(multiLang_name.FindIndex(lang => lang.language == inputLang) < 0) {
            if (multiLang_name.FindIndex(lang => lang.language == Language.enUS) < 0) {
                return eventActivityName;
            }
            return multiLang_name.Find(lang => lang.language == Language.enUS).content;
        }

        return multiLang_name.Find(lang => lang.language == inputLang).content;
    }

    public string getDesc(Language inputLang) {
        // Same fallback order as getName, ending at eventActivityDescription.
        if (multiLang_desc.FindIndex(lang => lang.language == inputLang) < 0) {
            if (multiLang_desc.FindIndex(lang => lang.language == Language.enUS) < 0) {
                return eventActivityDescription;
            }
            return multiLang_desc.Find(lang => lang.language == Language.enUS).content;
        }

        return multiLang_desc.Find(lang => lang.language == inputLang).content;
    }
}

[Serializable]
public class customDate
{
    /// <summary>
    /// The comparisons and date conversions in this class use month as DateTime's 1 to 12 value,
    /// not these zero-based names.
    /// </summary>
    public enum monthEnum { Jan = 0, Feb = 1, Mar = 2, Apr = 3, May = 4, Jun = 5, Jul = 6, Aug = 7, Sep = 8, Oct = 9, Nov = 10, Dec = 11 };
    public int year, month, day, hour;

    public customDate() {
        
    }

    public customDate(int y, int m, int d, int h) {
        year = y;
        month = m;
        day = d;
        hour = h;
    }

    public static bool hasExpired(customDate EndDate) {
        System.DateTime localTime = new System.DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
        customDate playerDate = new customDate(localTime.Year, localTime.Month, localTime.Day, localTime.Hour);

        // Expired only once the current hour is past EndDate's hour; an equal hour still counts as
        // running.
        if (EndDate.CompareTo(playerDate) >= 0) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Orders by year, month, day, then hour, returning -1, 0 or 1 whatever the size of the
    /// difference.
    /// </summary>
    public int CompareTo(customDate other) {
        if (year == other.year) {
            if (month == other.month) {
                if (day == other.day) {
                    if (hour == other.hour) {
                        return 0;
                    }
                    if (hour > other.hour) {
                        return 1;
                    } else {
                        return -1;
                    }
                } else {
                    if (day > other.day) {
                        return 1;
                    } else {
                        return -1;
                    }
                }
            } else {
                if (month > other.month) {
                    return 1;
                } else {
                    return -1;
                }
            }
        } else {
            if (year > other.year) {
                return 1;
            } else {
                return -1;
            }
        }
    }


    public override string ToString() {
        return string.Format("{0},{1},{2},{3}", year, month, day, hour);
    }

    public string getDateAsFormatMonthDayHour() {
        // hour is an int, so the minute part always prints 00; month 3, day 7, hour 9 gives 3/7
        // 09:00.
        return string.Format("{0}/{1} {2:D2}:{3:D2}", month, day, Mathf.FloorToInt(hour), Mathf.FloorToInt(hour*1000 % 1000 * 60));
    }

    public string suffix(int day) {
        // 11 to 13 fall in the 10 to 20 range and get th, while 21 gives st, 22 nd, 23 rd and 24
        // th.
        if (day >= 10 && day <= 20)
            return "th";
        else if (day % 10 == 1)
            return "st";
        else if (day % 10 == 2)
            return "nd";
        else if (day % 10 == 3)
            return "rd";
        else if (day % 10 >= 4)
            return "th";
        else
            return string.Empty;
    }
}

[Serializable]
public class multiLanguageString
{
    public Language language;
    public string content;

    public multiLanguageString() {

    }

    public multiLanguageString(Language lang, string cont) {
        language = lang;
        content = cont;
    }
}

[Serializable]
public class EventActivityMetaData {
    public string eventID;
    /// <summary>
    /// Copied from the event when the entry is created; updateActivities then keeps it in step in
    /// one direction or the other.
    /// </summary>
    public customDate endDate;
    /// <summary>
    /// Set by savePlayerActivityData once every entry in amdList is complete.
    /// </summary>
    public bool complete;

    //set false to keep this event saved even if it becomes inactive and unclaimed rewards are present
    public bool canBeRemoved = true;

    public List<ActivityMetaData> amdList = new List<ActivityMetaData>();

    public EventActivityMetaData() {}
    public EventActivityMetaData(EventActivity ea) {
        eventID = ea.eventID;
        // customDate is a class, so this shares the event's date object until either side is
        // reassigned.
        endDate = ea.endDate;
        foreach (Activity act in ea.activities) {
            // Passive bonuses carry no progress, so they get no entry.
            if (!(act is Activity_PassiveBonus)) {
                amdList.Add(new ActivityMetaData(act));
            }
        }
    }

    public bool IsNew {
        get {
            // True until this eventID appears in the player's event history list.
            return !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList.Contains(this.eventID);
        }
    }
}

[Serializable]
public class ActivityMetaData {
    public string activityID;
    public int storedAmount;
    public bool complete;
    public List<int> claimedTierRewards = new List<int>();
    public ActivityMetaData() {}
    public ActivityMetaData(Activity a) {
        activityID = a.activityID;
        if(a is Activity_PlayerAction) {
            // Shares the activity's claimed list rather than copying it.
            claimedTierRewards = (a as Activity_PlayerAction).ClaimedRewards;
            storedAmount = (a as Activity_PlayerAction).currentAmount;
        }
    }
}

/*
 * Drives one level node on the map. Awake caches the audio source, the child LevelPointScene and
 * the generator. Init loads the level's text and saved progress, updates unlock flags, builds UI
 * by status and remaps soul-stone rewards. Weekly levels first get their generation data rebuilt
 * from server time. LevelPointPath objects register in connectedPaths, and EnterBattle passes the
 * generation data, the progress and the ids of still-locked path ends to GlobalGameController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(DynamicLevelGenerater))]
public class LevelPoint : MonoBehaviour 
{
    public static MapLevelDataList mapLevelDataList;
    private LevelPointScene levelPointScene;
    private DynamicLevelGenerater dynamicLevelGenerater;
    private TextDatabase.LevelDataWiID levelTextData; 
    /// <summary>
    /// Returns null until Awake or UpdateDynamicLevelGeneratorFromLevelData has cached the
    /// generator.
    /// </summary>
    public DynamicLevelGenerationData DynamicLevelData
    {
        get
        {
            if(dynamicLevelGenerater != null)
            {
                return dynamicLevelGenerater.data;
            }
            return null;
        }
    }
    private LevelPointProgressData levelProgressData;
    public LevelPointProgressData LevelProgressData
    {
        get
        {
            return levelProgressData;
        }
    }
    public LevelPointScene LevelPointScene
    {
        get
        {
            return levelPointScene;
        }
    }
    public TextDatabase.LevelDataWiID LevelTextData
    {
        get
        {
            return levelTextData;
        }
    }
	// level id
	public int id;
    public int sectionId = 1;
    public LevelPointType type;
    private AudioSource m_Audio;
    public AudioClip sfx_select;

    public bool lockedBySectionDoor { get; set; }

    [Header("Floating Name Text")]
    public GameObject ui_name_prefab;
    /// <summary>
    /// In Init it is rotated by this point's rotation and added to the scene position; with no
    /// rotation the default puts the label 2.65 units up and 0.1 to the left.
    /// </summary>
    public Vector3 ui_name_offset = new Vector3(-0.1f, 2.65f, 0f);
    public Vector3 ui_name_rotationOffset;
    [HideInInspector]
    public GameObject ui_name;
    public bool doesDisplayName;
 
    [Header("Floating Extra Indicator")]
    public GameObject ui_indicator_prefab;
    public Vector3 indicator_offset;
	public bool showOnCompleted;

    [Header("Stars")]
    public bool shouldDisplayStars;
    [HideInInspector]
    public bool didCreateIndicator = false;

    [Header("Tickets")]
    public GameObject ticketStructure;
    public GameObject ticketPrefab;
    private List<GameObject> ticketList = new List<GameObject>();

    [HideInInspector]
    public bool visited = false;

    [HideInInspector]
	public List<LevelPointPath> connectedPaths = new List<LevelPointPath>();
    [HideInInspector]
    public List<LevelPointPath> inverseConnectedPaths = new List<LevelPointPath>();

    private void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        // Searches inactive children too, so a scene that starts disabled is still found; Init and
        // Unlock toggle that object.
        levelPointScene = GetComponentInChildren<LevelPointScene>(true);
        dynamicLevelGenerater = GetComponent<DynamicLevelGenerater>();
    }

	public void Init()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        levelTextData = Singleton<TextDatabase>.Instance.uielementData.levelDataList.Find(ld => ld.ID == id);
        // The weekly rewrite runs before the progress, UI and reward steps, so they all see the
        // day's data.
        if(dynamicLevelGenerater !=null && dynamicLevelGenerater.data.levelMode == LevelMode.weekly)
        {
            InitWeeklyLevel(dynamicLevelGenerater.data);
        }
        
        levelProgressData = player.currentSave.mapData.GetOrAddLevelProgressData(id, LevelStatus.locked);
        // Elite opens on a finished level once the player has reached UNLOCK_ELITEMODE_LEVEL, solo on a level whose
        // elite is won once solo mode is unlocked; levels finished earlier open here when the player gets there.
        levelProgressData.isUnlockElite |= levelProgressData.st == LevelStatus.hasFinished && player.currentSave.mapData.farthestLevelPointId >= GlobalSettings.UNLOCK_ELITEMODE_LEVEL;
        // As on the line above, |= only turns the flag on; a level whose e is 0 keeps the saved
        // value.
        levelProgressData.isUnlockSolo |= levelProgressData.e > 0 && Singleton<GlobalGameController>.Instance.soloModeIsUnlocked;
        visited = false;

        // The label is made only for points that are not locked; it is reparented with
        // worldPositionStays false, so its rotation and position are set again afterwards.
        if (doesDisplayName && levelProgressData.st != LevelStatus.locked && ui_name_prefab != null)
        {
            ui_name = Instantiate(ui_name_prefab, transform.position + ui_name_offset, ui_name_prefab.transform.rotation);
            ui_name.transform.SetParent(SingleInstance<MapManager>.Instance.worldCanvas.transform, false);
            ui_name.transform.rotation = Quaternion.Euler(ui_name_rotationOffset + transform.eulerAngles );
            ui_name.transform.position = levelPointScene.transform.position + transform.rotation * ui_name_offset;
			ui_name.GetComponentInChildren<Text>().text = id.ToString();
        }

        // A justUnlocked label stays hidden until LevelPointScene.OnDrop activates it after the
        // drop animation.
        if(ui_name != null)
        {
            if(levelProgressData.st == LevelStatus.justUnlocked || levelProgressData.st == LevelStatus.locked)
            {
                ui_name.SetActive(false);
            }
        }
        
		// setting level state

		LevelStatus levelStatus = levelProgressData.st;

        if(dynamicLevelGenerater.data.levelMode == LevelMode.survival)
        {
            createTickets(ItemType.survivalTicket);
        }

        if (dynamicLevelGenerater.data.levelMode == LevelMode.weekly)
        {
            createTickets(ItemType.weeklyTicket);
        }
        
        // The n count sets how many stars turn gold; e > 0 and c > 0 switch the inner and outer
        // rings to the finished material.
        levelPointScene.Init(shouldDisplayStars, levelProgressData.n, levelProgressData.e > 0, levelProgressData.c > 0);

		// showOnCompleted decides which statuses get an indicator: finished levels when true,
		// unFinished and justUnlocked when false; locked levels never get one.
		if (levelStatus == LevelStatus.hasFinished)
        {
			if(showOnCompleted && ui_indicator_prefab != null)
            {
				// The spawn position is overwritten after parenting, so indicator_offset ends up
				// as an offset local to the scene.
				GameObject ui_indicator = Instantiate(ui_indicator_prefab, indicator_offset, Quaternion.Euler(Vector3.zero));
				ui_indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>(true).transform, false);
				ui_indicator.transform.localPosition = indicator_offset;
			}
		}
        else if (levelStatus == LevelStatus.unFinished)
        {
			if(!showOnCompleted && ui_indicator_prefab != null)
            {
                GameObject ui_indicator = Instantiate(ui_indicator_prefab, indicator_offset, Quaternion.Euler(Vector3.zero));
                ui_indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>().transform, false);
				ui_indicator.transform.localPosition = indicator_offset;
				didCreateIndicator = true;
			}
		}
        else if (levelStatus == LevelStatus.justUnlocked)
        {
		    if(!showOnCompleted && ui_indicator_prefab != null)
            {
				GameObject ui_indicator = Instantiate(ui_indicator_prefab, indicator_offset, Quaternion.Euler(Vector3.zero));
                ui_indicator.transform.SetParent(GetComponentInChildren<LevelPointScene>(true).transform, false);
				ui_indicator.transform.localPosition = indicator_offset;
				didCreateIndicator = true;
			}
            // The scene stays hidden until Unlock reactivates it and plays its drop.
            if (levelPointScene != null)
            {
                levelPointScene.gameObject.SetActive(false);
            }
		}
        else if (levelStatus == LevelStatus.locked && levelPointScene != null)
        {
			levelPointScene.gameObject.SetActive(false);
		}

        // Replace the hero of soul stone rewards with the next available one if it is not available.
        for (int i = 0; i < dynamicLevelGenerater.data.starRatingParameters.rewards.Count; i ++ )
        {
            for (int j = 0; j < dynamicLevelGenerater.data.starRatingParameters.rewards[i].rewardList.Count; j ++ )
            {
                RewardListData rewards = dynamicLevelGenerater.data.starRatingParameters.rewards[i];
                Reward r = rewards.rewardList[j];
                if(r.myRewardType == ItemType.soulStone)
                {
                    int heroId = 0;
                    if(int.TryParse(r.param_1, out heroId) && !Singleton<HeroPool>.Instance.HasAvailableHero(heroId))
                    {
                        heroId = Singleton<HeroPool>.Instance.GetNextAvailableHeroId(heroId);
                    }
                    r.param_1 = heroId.ToString();
                }
                RewardListData s = dynamicLevelGenerater.data.starRatingParameters.rewards[i];
                s.rewardList[j] = r;
            }
        }
	}

    /// <summary>
    /// Copies only the star rating parameters, fetching the generator first if Awake has not cached
    /// it; with no generator nothing changes.
    /// </summary>
    public void UpdateDynamicLevelGeneratorFromLevelData(LevelPointMetaData _data)
    {
        if(dynamicLevelGenerater == null)
        {
            dynamicLevelGenerater = GetComponent<DynamicLevelGenerater>();
        }
    
        if(dynamicLevelGenerater != null)
        {
            dynamicLevelGenerater.data.starRatingParameters = _data.starRatingParameters;
        }
    }

    /// <summary>
    /// When the saved first weekly day is 0 or equals today's whole-day count, the data stays as
    /// configured. Otherwise the date's DayOfWeek (0 Sunday to 6 Saturday) picks the day's entry,
    /// so the list needs seven entries, and its DayOfYear picks the stone rewards.
    /// </summary>
    void InitWeeklyLevel(DynamicLevelGenerationData gData)
    {
        int currentDay = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
        int firstDay =  Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstEnterWeeklyDay;
    
        if(firstDay == 0 || currentDay == firstDay)
        {
            return;
        }
         
        System.TimeSpan serverTime = Singleton<PlayFabManager>.Instance.currentServerTime;
        System.DateTime serverDateTime = GlobalGameController.startDateTime + serverTime;
        // Any exception, such as an unknown dayMoment name, no challenge of the day's type or too
        // short a day list, is logged, and gData keeps whatever had changed before it.
        try
        {
            WeeklyLevelManager weeklyLevelManager = Singleton<GlobalGameController>.Instance.CurrentWeeklyLevelManager;
            if(weeklyLevelManager == null || weeklyLevelManager.weeklyLevelDataList.Count == 0)
            {
                Debug.LogError("Failed to instantiate weekly level manageer");
                return;
            }

            WeeklyLevelData weeklyLevelData = weeklyLevelManager.weeklyLevelDataList[(int)serverDateTime.DayOfWeek];
            gData.dayMoment = (DayMoment)System.Enum.Parse(typeof(DayMoment), weeklyLevelData.dayMoment);
            LevelChallenge.Type challengeType = weeklyLevelData.challengeType;
            WeeklyChallengData weeklyChallenge = weeklyLevelManager.weeklyChallengeData.Find(wcd => wcd.challengData.type == challengeType);
            weeklyChallenge.GetRandomStage(gData.specifiedLevels, ref gData.fixedDifficulty);
            gData.challengeDataList.Clear();
            gData.challengeDataList.Add(weeklyChallenge.challengData);
            // Super rewards are reset to the manager's defaults; the day's hero stone and pu stone
            // rewards are added only when their type is not none.
            gData.starRatingParameters.superRewards.Clear(); 
            gData.starRatingParameters.superRewards.AddRange(weeklyLevelManager.defaultRewardData);
            Reward heroStoneReward = weeklyLevelManager.GetHeroStoneRewardOfTheDay(serverDateTime.DayOfYear);
            if(heroStoneReward.myRewardType != ItemType.none)
            {
                gData.starRatingParameters.superRewards.Add(heroStoneReward);
            }
            Reward puStoneReward = weeklyLevelManager.GetPuStoneRewardOfTheDay(serverDateTime.DayOfYear);
            if(puStoneReward.myRewardType != ItemType.none)
            {
                gData.starRatingParameters.superRewards.Add(puStoneReward);
            }
            
        }
        catch
        {
            Debug.LogError("The weekly configuration data is corrupt.");
        }
       
    }

    public void createTickets(ItemType ticketType)
    {
    }
    
    /// <summary>
    /// The tutorial flag and pop need a scene; the sound needs an audio source and playSound true.
    /// </summary>
    public void Select(bool playSound)
    {
        if (levelPointScene != null)
        {
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasTappedFirstMapItem == false)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasTappedFirstMapItem = true;
            }

            levelPointScene.Pop();
        }

        if (m_Audio != null)
        {
            if (playSound)
            {
                AudioManager.PlayAudio(m_Audio, sfx_select, false);
            }
        }
    }

    public void Unlock()
    {
        if (levelPointScene != null)
        {
            levelPointScene.gameObject.SetActive(true);
            levelPointScene.Drop();
            
            levelProgressData.st = LevelStatus.unFinished;
        }
    }

    public void LockSection()
    {
        lockedBySectionDoor = true;
        // GetComponentInChildren checks this object first and includes inactive children, so the
        // collider is found even while the scene is hidden.
        GetComponentInChildren<Collider>(true).enabled = false;
    }

    public void UnlockSection()
    {
        lockedBySectionDoor = false;
        GetComponentInChildren<Collider>(true).enabled = true;
    }

    /// <summary>
    /// Points that are locked or have no progress do nothing. Pending unlocks are collected before
    /// the battle starts, the Halloween change edits the generation data in place, and justUnlocked
    /// becomes unFinished only after the battle call.
    /// </summary>
    public void EnterBattle()
    {
        if (levelProgressData == null)
        {
            return;
        }

        if(levelProgressData.st == LevelStatus.locked)
        {
            return;
        }
        
        List<int> pendingUnlock = GetPendingUnlock();

        // 节日活动
        DecorateLevelDataInHalloween(dynamicLevelGenerater.data);

        Singleton<GlobalGameController>.Instance.EnterBattle(dynamicLevelGenerater.data, levelProgressData, pendingUnlock);

        if (levelProgressData.st == LevelStatus.justUnlocked)
        {
            levelProgressData.st = LevelStatus.unFinished;
        }
    }

    /// <summary>
    /// Example: with one path ending at a locked point and one at a finished point, only the locked
    /// end's progress id is returned; ends that are null or have no progress are skipped.
    /// </summary>
    private List<int> GetPendingUnlock()
    {
        List<int> result = new List<int>();
        foreach (LevelPointPath path in connectedPaths)
        {
            LevelPoint potentialPendingUnlockPoint = path.endLevelPoint;

            if (potentialPendingUnlockPoint == null || potentialPendingUnlockPoint.LevelProgressData == null || potentialPendingUnlockPoint.LevelProgressData.st != LevelStatus.locked)
            {
                continue;
            }

            result.Add(potentialPendingUnlockPoint.levelProgressData.id);
        }

        return result;
    }

    /// <summary>
    /// Acts only when this point is the path's end and is still justUnlocked, then runs Unlock to
    /// drop the scene in.
    /// </summary>
    private void Handle_LevelPointPath_OnLevelPathUnlocked(LevelPointPath path, LevelPoint start, LevelPoint end)
    {
        if (end == this)
        {
            if (levelProgressData.st == LevelStatus.justUnlocked)
            {
                Unlock();
            }
        }
    }

    /// <summary>
    /// Only survival levels during Halloween change: the first stage gets a _halloween suffix
    /// unless its name already contains it, so stage_3 becomes stage_3_halloween, and the day
    /// moment becomes night. An empty stage list is logged.
    /// </summary>
    void DecorateLevelDataInHalloween(DynamicLevelGenerationData data)
    {
        if(Halloween.IsActivated && data.levelMode == LevelMode.survival)
        {
            try
            {
                // change specified stage to specified halloween stage;
                string originalStageName = data.specifiedLevels[0].name;
                if(! originalStageName.Contains("_halloween"))
                    originalStageName += "_halloween";
                data.specifiedLevels[0].name = originalStageName;
                data.dayMoment = DayMoment.night;
            }
            catch
            {
                Debug.LogError("Failed to set exception for survival level in halloween week");
            }
        }
    }

}

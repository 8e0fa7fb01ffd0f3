/*
 * Builds and drives the pre-battle screen for one level point. init reads the level's generation
 * data and progress, settles the difficulty (normal, elite or solo) and then fills the panel's
 * parts: entry cost, survival tier selectors, solo hero badges, the battle deck of hero buttons,
 * the loot preview, the challenge list and the pre-battle purchase shelves. Banner presses call
 * the set*Mode methods, which restyle the panel and rebuild those parts for the new difficulty.
 * Deck edits are written back to the player's save through updatePlayerSave, which hidePanel also
 * calls before closing. init must run before the background is shown, because Update reads
 * levelData every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.ComponentModel;
using ZombieRollerz;
using TMPro;

public class UI_PrebattlePanelScript : UI_Panel
{
    
	/// <summary>
	/// Number of deck slots to build. initBattleDeckPanel takes it from survivalModeBattleDeckSize
	/// in canUseUnlockedHeroGradually mode and from adventureModeBattleDeckSize otherwise.
	/// </summary>
	private int maxBattleDeck;
	
	
    /// <summary>
    /// The set*Mode methods swap BG between the three sprites below. setBanners leaves
    /// topBannerAudio unmuted only when elite or solo can be reached.
    /// </summary>
    [Header("Color Changes")]
    public Image BG;
    public Sprite soloBG;
    public Sprite eliteBG;
    public Sprite normalBG;
    public SimpleUIAudioLogic_Button topBannerAudio;
    
    /// <summary>
    /// Update colours entryNumber each frame. entryImage is set in initBattleDeckPanel to the
    /// survival ticket, weekly ticket or vitality icon.
    /// </summary>
    [Header("Entry")]
    public Button fightButton;
    public Image entryImage;
    public TextMeshProUGUI entryText;
	public TextMeshProUGUI entryNumber;
    /// <summary>
    /// Shown only for survival and weekly levels, where entry costs a ticket; clicking it runs
    /// OnTicketHelpButtonClicked.
    /// </summary>
    public Button specitalTicketHelpButton;
	
	[Header("Level")]
	public TextMeshProUGUI LevelName;
	public Text LevelDescription;
	public GameObject difficultyDropDown;

    /// <summary>
    /// The set*Mode methods toggle these, and setBanners then hides any whose difficulty can't be
    /// reached on this level.
    /// </summary>
    [Header("Elite Toggles")]
    public GameObject EliteShortBanner;
    public GameObject EliteLongBanner;
    public GameObject EliteSkull;

    [Header("Solo Toggles")]
    public GameObject soloScrollview;
    public GameObject SoloShortBanner;
    public GameObject SoloLongBanner;
    public GameObject SoloHelmet;
    public GameObject soloBadgeObject;
    public Transform soloBadgeGroup;

    /// <summary>
    /// initLootPanel makes one imageTemplate copy under lootPanel per loot entry. tmrLoot previews
    /// tomorrow's weekly reward and is hidden in the other modes.
    /// </summary>
    [Header("Loot")]
	public Transform lootPanel;
	public GameObject imageTemplate;
    public GameObject tmrLoot;
    public UI_TooltipHandler tomorrowTooltip;
	
	[Header("Challenges")]
	public GameObject ChallengesPanel;
	public GameObject ChallengeItemPrefab;
	
	[HideInInspector]
	public LevelPoint curLevelPoint;
	/// <summary>
	/// init assigns this the same reference as curLevelGenerationData, so changes made through
	/// either field (mod amounts, fixedDifficulty, ratings) land on the same object.
	/// </summary>
	private DynamicLevelGenerationData levelData;

    [HideInInspector]
	public List<GameObject> battleDeckList = new List<GameObject>();

    [HideInInspector]
    public List<GameObject> itemDeckList = new List<GameObject>();

    [HideInInspector]
    public List<PrebattleItem> prebattleitemList = new List<PrebattleItem>();

    [HideInInspector]
    public List<int> prebattleItemPrices = new List<int>();

    [Header("Survival")]
    public GameObject survivalTierItemPrefab;
    public Transform survivalTierItemGroup;
    public TextMeshProUGUI survivalRewardMultiplier;

    [Header("Battledeck")]
    public GameObject BattleDeckPanel;
    public GameObject ItemPanel;
    public GameObject BattleDeckPrefab;
    public GameObject ItemPrefab;
    public GameObject LockedItemPrefab;
    public GameObject BattleDeckImage;
    public Text chooseYourTeamText;

    public int adventureModeBattleDeckSize;
    public int survivalModeBattleDeckSize;
    [HideInInspector]
    public int selectedHeroID;
    /// <summary>
    /// Both fields are static, so they outlive a single opening. init keeps the previous difficulty
    /// unless the level's unlock state rules it out.
    /// </summary>
    public static LevelDifficulty currentDifficulty;
    public static LevelMode currentMode;

    public DynamicLevelGenerationData CurrentLevelGenerationData { get { return curLevelGenerationData; } }
    /// <summary>
    /// Working hero-usage mode: solo mode forces canUseUnlockedHeroGradually, and the other modes
    /// copy it back from the level data. initUserHeroMode keeps the value seen at init so hidePanel
    /// can restore it.
    /// </summary>
    private UseHeroMode useHeroMode;
	/// <summary>
	/// Base description text, kept so Update and ShowRecommendedRating can rebuild LevelDescription
	/// from it each time instead of adding to what is already shown.
	/// </summary>
	private string storedLevelDescription;
	
	/// <summary>
	/// Cached once in Awake, so setFightButtonInteractable only reaches the images that were
	/// children of fightButton at that point.
	/// </summary>
	private UIToggleImageGreyScale[] fightButtonGreyscaleList;

    public Sprite energySprite;
    public Sprite reviveSprite;
    public Sprite powerupSprite;

    private DynamicLevelGenerationData curLevelGenerationData;
    private UseHeroMode initUserHeroMode;

    /// <summary>
    /// Raised at the very end of init, after every sub-panel has been built.
    /// </summary>
    public static System.Action OnInitialized;

    /// <summary>
    /// Returns 9999 while levelData is null, that is before init has run.
    /// </summary>
    public int currentVitalityCost
    {
        get
        {
            if (levelData != null)
                return levelData.vitalityCost;
            else
                return 9999;
        }
    }

    /// <summary>
    /// Pairs a loot item with flags naming the source it drops from (star index, elite or
    /// challenge). getDescription turns these into tooltip text.
    /// </summary>
    protected class lootLocation : System.Object
    {
        public ZombieRollerz.Item myItem;
        public bool oneStar = false;
        public bool twoStar = false;
        public bool threeStar = false;
        public bool eliteStar = false;
        public bool challengeStar = false;

        public lootLocation(ZombieRollerz.Item theItem)
        {
            myItem = theItem;
        }

        /// <summary>
        /// star is a zero-based reward index: 0 sets oneStar, 1 twoStar, 2 threeStar; any other
        /// value sets no flag. In initLootPanel, a powerup stone from reward list i = 1 becomes "2
        /// stars".
        /// </summary>
        public lootLocation(ZombieRollerz.Item theItem, int star)
        {
            myItem = theItem;
			
			if(star == 0)
			{
				oneStar = true;
			}
			else if(star == 1)
			{
				twoStar = true;
			}			
			else if(star == 2)
			{
				threeStar = true;
			}					
        }
        public lootLocation(ZombieRollerz.Item theItem, bool elite, bool challenge)
        {
            myItem = theItem;
            eliteStar = elite;
            challengeStar = challenge;
        }
        public lootLocation(ZombieRollerz.Item theItem, bool one, bool two, bool three, bool elite, bool challenge)
        {
            myItem = theItem;
            oneStar = one;
            twoStar = two;
            threeStar = three;
            eliteStar = elite;
            challengeStar = challenge;
        }		
		
		
		
		/// <summary>
		/// Looks up the item name under ItemId + "_n". Soulstones also get their description. Then
		/// each set flag appends its own phrase, so an item with both twoStar and eliteStar gets
		/// both. A null item gives an empty string.
		/// </summary>
		public string getDescription()
		{
			if(myItem != null)
			{
				string desc = Singleton<TextDatabase>.Instance.uielementDict[myItem.ItemId + "_n"];
				
				if (myItem.ItemId.Contains("soulstone"))
				{
					desc += ". " + myItem.GetDescription;
					// Drops the final character of the combined text, which now ends with the
					// soulstone description.
					desc = desc.Remove(desc.Length - 1, 1);
				}

				if (oneStar)
				{
					desc += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 1);
				}
				
				if(twoStar)
				{
					desc += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 2); 
				}
				
				
				if(threeStar)
				{
					desc += string.Format(Singleton<TextDatabase>.Instance.uielementData.itemInStar, 3);
				}

				if (eliteStar)
				{
                    desc += Singleton<TextDatabase>.Instance.uielementData.itemInElite;
				}

                if (challengeStar)
                {
                    desc += Singleton<TextDatabase>.Instance.uielementData.itemInChallenge;
                }
				
				return desc;
			}
			
			return string.Empty;
		}
    }

    private void Awake()
    {
       // Cached here rather than in OnEnable because setFightButtonInteractable, called from init,
       // loops over this array.
       fightButtonGreyscaleList = fightButton.GetComponentsInChildren<UIToggleImageGreyScale>();
    }

    void OnEnable()
    {
        // Only the help-window subscription lives here. The powerup-replaced handler is added in
        // showPanel and removed in hidePanel and OnDisable.
        UI_HelpWindowItem.OnHelpWindowItemClicked += UI_HelpWindowItem_OnHelpWindowItemClicked;
        myType = UI_Panel.panelType.prebattle;
		
    }
    void OnDisable()
    {
        UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
        UI_HelpWindowItem.OnHelpWindowItemClicked -= UI_HelpWindowItem_OnHelpWindowItemClicked;
    }

    /// <summary>
    /// Keeps one PowerupMetaData on at most one hero. Every other deck button holding the same
    /// instance (compared with ==) is reset to Genre.none. The save is rewritten only if something
    /// was cleared, while the rating text is always refreshed.
    /// </summary>
    private void UI_PowerupSelectionPanel_OnPowerupReplaced(UI_Ark_HeroButton heroButton, PowerupMetaData pmd)
    {
        bool required = false;
        foreach(Transform transform in BattleDeckPanel.transform)
        {
            UI_Ark_HeroButton otherHeroButton = transform.GetComponent<UI_Ark_HeroButton>();
            //another hero's button had the same powerup, so clear it there
            if (otherHeroButton == heroButton)
            {
                continue; 
            }
            if (otherHeroButton.myHero.powerupData == pmd)
            {
                required = true;
                otherHeroButton.setPowerup(new PowerupMetaData(PowerUp.Genre.none));
            }
        }
        if(required)
            updatePlayerSave();
		
		ShowHeroRating();
    }

    private void UI_HelpWindowItem_OnHelpWindowItemClicked()
    {
        hidePanel();
    }

    void Update()
    {
        // Runs only while the background is shown. It recolours the cost white or red against the
        // player's bank every frame, so the colour follows spending without any event.
        if (background.activeSelf == true)
        {
            if (currentMode == LevelMode.adventure)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] >= levelData.vitalityCost)
                {
                    entryNumber.color = Color.white;
                }
                else
                {
                    entryNumber.color = Color.red;
                }
            }
			
			if(currentMode == LevelMode.survival)
			{
				if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] > 0)
				{
                    entryNumber.color = Color.white;                  
				}
				else
				{
					// Rebuilds the text from storedLevelDescription and appends a countdown made
					// from refreshTimer seconds. For example, 3725 gives 3725/3600 → 1 hour,
					// 125/60 → 2 minutes, 125%60 → 5 seconds, shown as "01:02:05". Rewriting the
					// whole text each frame stops the countdown from piling up.
					LevelDescription.text = string.Format("{0} {1} {2:D2}:{3:D2}:{4:D2}", storedLevelDescription, 
                                                                                                 Singleton<TextDatabase>.Instance.uielementData.moreTicketsIn, 
                                                                                                 (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600f), 
                                                                                                 (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer % 3600f / 60f), 
                                                                                                 (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer % 3600f % 60f));
					entryNumber.color = Color.red;
				}
			}	
			
			if(currentMode == LevelMode.weekly)
			{
				if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.weeklyTicket] > 0)
				{
                    entryNumber.color = Color.white;
                }
                else
                {
					// Same countdown as the survival branch, driven by the weekly ticket balance
					// instead.
					LevelDescription.text = string.Format("{0} {1} {2:D2}:{3:D2}:{4:D2}", storedLevelDescription,
                                                                                                Singleton<TextDatabase>.Instance.uielementData.moreTicketsIn,
                                                                                                (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600f),
                                                                                                (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer % 3600f / 60f),
                                                                                                (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer % 3600f % 60f));
					entryNumber.color = Color.red;
				}
			}
        }
    }

    //==============================
    //show/hide panel functions
    public override void showPanel()
    {
        // The subscription added here is removed by hidePanel or OnDisable, whichever runs first;
        // removing a handler twice does nothing.
        base.showPanel();
        
        UI_PowerupSelectionPanel.OnPowerupReplaced += UI_PowerupSelectionPanel_OnPowerupReplaced;

    }
    public override void hidePanel()
    {
        // Acts only while the foreground is active, so a second call is a no-op. Purchase
        // selections are dropped and the deck is saved before the panel is hidden and taken off
        // the panel stack.
        if (foreground.activeSelf == true)
        {
            deselectAllPrebattleItems();
            updatePlayerSave();
			
            SingleInstance<MapCanvas>.Instance.HideInformationPanel();
            UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
            this.background.SetActive(false);
            this.foreground.SetActive(false);
			
            if(curLevelPoint != null)
            {
                curLevelPoint.DynamicLevelData.useHeroMode = initUserHeroMode;
            }
			
			SingleInstance<UI_PanelController>.Instance.removePanelFromStack(this);
        }
    }
    /// <summary>
    /// Main entry point: call it each time the panel opens for a level point. It sets level text
    /// and mode, settles the difficulty, builds the survival tiers and solo badges, then the deck,
    /// loot, challenges and item shelves, and finally raises OnInitialized.
    /// </summary>
    public void init(LevelPoint levelPoint)
    {
        curLevelPoint = levelPoint;
        curLevelGenerationData = levelData = levelPoint.DynamicLevelData;
		
		// Falls back to "Level " + id when there is no text data, or when reading it throws a
		// NullReferenceException.
		if(levelPoint.LevelTextData != null)
		{
            try
            {
                LevelName.text = levelPoint.LevelTextData.Name;
                LevelDescription.text = levelPoint.LevelTextData.Desc;
                storedLevelDescription = levelPoint.LevelTextData.Desc;
            }
            catch (System.NullReferenceException e)
            {
                Debug.LogErrorFormat("NullReference, add the level name and description to TextDatabase:{0}", e.StackTrace);
                LevelName.text = "Level " + levelPoint.id;
                LevelDescription.text = string.Empty;
                storedLevelDescription = string.Empty;
            }
        }
		else
		{
			LevelName.text = "Level " + levelPoint.id;
			LevelDescription.text = string.Empty;
			storedLevelDescription = string.Empty;
		}

        currentMode = levelData.levelMode;
        useHeroMode = levelData.useHeroMode;
        initUserHeroMode = levelData.useHeroMode;

		setFightButtonInteractable(true);
        
        // Keeps the static difficulty from the last opening unless this level rules it out.
        // Without elite unlocked or supported, it is forced to normal. With elite open but solo
        // locked, a leftover solo drops to elite. For example, a previous solo visit followed by a
        // level with only elite unlocked opens in elite.
        if (!curLevelPoint.LevelProgressData.isUnlockElite || !curLevelGenerationData.supportEliteDifficulty)
        {
            currentDifficulty = LevelDifficulty.normal;
        }
        else if (!curLevelPoint.LevelProgressData.isUnlockSolo && currentDifficulty == LevelDifficulty.solo)
        {
            currentDifficulty = LevelDifficulty.elite;
        }

        // The set*Mode(false) calls restyle the panel and refresh loot and the recommended rating,
        // but leave the deck and challenges alone; init builds those itself further down.
        switch (currentDifficulty)
        {
			case LevelDifficulty.normal:
					setNormalMode(false);					
				break;
			case LevelDifficulty.elite:
					setEliteMode(false);					
				break;
			case LevelDifficulty.solo:
					setSoloMode(false);					
				break;
        }
  
		
        // Adventure shows the vitality cost. Survival and weekly always cost a single ticket.
        if (currentMode == LevelMode.adventure)
        {
            entryNumber.text = levelData.vitalityCost.ToString();
        }
        else
        {
            entryNumber.text = "1";
        }


        // A new server day (whole days of currentServerTime that differ from lastWeeklyRewardTime)
        // resets the weekly drop counter. The description is then replaced by challenge name and
        // condition; with several challenges, the last non-null one is what stays shown.
        if (currentMode == LevelMode.weekly || curLevelGenerationData.forceRunChallenges)
        {
            if ((int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays != Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastWeeklyRewardTime)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyRewardDropTimes = 0;
            }

            if (levelData.challengeDataList.Count > 0)
            {
                for (int i = 0; i < levelData.challengeDataList.Count; i++)
                {
                    LevelChallengeData challengeData = levelData.challengeDataList[i];
                    LevelChallenge challenge = LevelChallenge.GetChallengeInstance(challengeData);

                    if (challenge != null)
                    {
                        LevelDescription.text = string.Format("{0}:{1}", challenge.ChallengeName, challenge.GetCondition());
                    }
                }
            }
        }

        // Old tier items are destroyed in every mode, so switching from a survival level to
        // another mode leaves the group empty.
        foreach (Transform survivalTierItem in survivalTierItemGroup)
        {
            Destroy(survivalTierItem.gameObject);
        }

        // Builds one selector per tier from min to max. A tier is current when it equals the
        // global tier and is unlocked. Tier 1 is forced current when survivalMaxTier is 0 or less.
        // If the saved last tier lies outside the range, the first unlocked tier that isn't
        // already current takes over. For example, with tiers 1–5, survivalMaxTier 2 and global
        // tier 3, tiers 1–3 are unlocked and tier 3 is current.
        if (currentMode == LevelMode.survival)
        {
            survivalRewardMultiplier.enabled = true;
            bool hasSetCurretTier = false;
            int maxtier = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.survivalMaxTier;
            int lastTier = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastSurvivalModeTier;
            bool allTierOutOfRange = lastTier < levelData.survivalTier_min || lastTier > levelData.survivalTier_max;
            for (int i = levelData.survivalTier_min; i <= levelData.survivalTier_max; i ++)
            {
                GameObject survivalTierItem = Instantiate(survivalTierItemPrefab);
                survivalTierItem.transform.SetParent(survivalTierItemGroup, false);
                survivalTierItem.transform.localScale = Vector3.one;

                UI_SurvivalMode_TierItem uiTierItem = survivalTierItem.GetComponent<UI_SurvivalMode_TierItem>();

                bool locked = IsSurvivalTierLocked(i);

                bool isCurrentTier = i == Singleton<GlobalGameController>.Instance.currentSurvivalModeTier && !locked;
                if(i == 1 && maxtier <= 0)
                {
                    isCurrentTier = true;
                    locked = false;
                    Singleton<GlobalGameController>.Instance.currentSurvivalModeTier = 1;
                }

                if (!locked && !hasSetCurretTier && !isCurrentTier)
                {
                    if (allTierOutOfRange)
                    {
                        isCurrentTier = true;
                        allTierOutOfRange = false;
                    }
                }

                uiTierItem.Init(i, isCurrentTier, locked);

                if (isCurrentTier)
                {
                    hasSetCurretTier = isCurrentTier;
                }
            }

            // Mod amounts come from the global tier, which the loop above may have set to 1.
            levelData.levelModAmount = GlobalSettings.SurvivalModeLevelModAmount(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
            levelData.superLevelModAmount = GlobalSettings.SurvivalModeSuperLevelModAmount(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);

            // With no current tier, Fight stays disabled until OnSurvivalModeTierChanged accepts a
            // tier and turns it back on.
            if (!hasSetCurretTier)
            {
                setFightButtonInteractable(false);
            }
        }
        else
        {
            survivalRewardMultiplier.enabled = false;
        }

        // Badges are rebuilt on each init. They are shown only for adventure levels with solo
        // unlocked and elite supported, the same test setBanners uses for the solo banners.
        foreach (Transform transform in soloBadgeGroup)
        {
            Destroy(transform.gameObject);
        }

        if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportEliteDifficulty && currentMode == LevelMode.adventure)
        {
            foreach (Hero hero in Singleton<HeroPool>.Instance.heros)
            {
                // Skips heroes with IDs 10000 and 0 as well as heroes that aren't available.
                if (hero.ID != 10000 && hero.ID != 0 && hero.IsAvailable)
                {
                    GameObject badge = Instantiate(soloBadgeObject);
                    badge.transform.SetParent(soloBadgeGroup, false);
                    badge.transform.localScale = Vector3.one;

                    Hero playerOwnedHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(hero.ID);

                    badge.GetComponent<Image>().sprite = hero.SoloBadgeIcon;
                    int levelId = 0;
					
					try
					{
						// Finished solo levels are checked by the text data's ID, falling back to
						// the level point's id when reading it throws.
						levelId = curLevelPoint.LevelTextData.ID;
					}
					catch (System.NullReferenceException e)
					{
						Debug.LogErrorFormat("NullReference, add the level name and description to TextDatabase:{0}", e.StackTrace);
						levelId = curLevelPoint.id;
					}
					

                    // Full colour (greyscale 0) marks a hero who owns and has finished this level
                    // in solo; every other hero, including ones the player doesn't own, is fully
                    // grey.
                    if (playerOwnedHero != null && playerOwnedHero.HasFinishedSoloLevel(levelId))
                    {
                        badge.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                    }
                    else
                    {
                        badge.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                    }

                    string tooltipText;
                    
                    // The localized name is looked up under the hero name reduced by
                    // KeepAlphabeticalAndTransToLower; if that key is missing, the raw name goes
                    // into the badge format instead.
                    if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out tooltipText))
                    {
                        badge.GetComponent<UI_TooltipHandler>().tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, tooltipText);
                    }
                    else
                    {
                        badge.GetComponent<UI_TooltipHandler>().tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.heroBadge, hero.Name);
                    }
                }
            }
        }








        //here is the content painting logic
        //=========================================
        initBattleDeckPanel(levelData);
		initLootPanel(currentDifficulty);
		initChallengePanel(currentDifficulty);
        initItemPanel();

        if (levelPoint.DynamicLevelData.levelMode == LevelMode.survival || levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
        {
            specitalTicketHelpButton.gameObject.SetActive(true);
        }
        else
        {
            specitalTicketHelpButton.gameObject.SetActive(false);
        }

        // Skipped when challenges are forced, so the challenge text written earlier in init stays
        // in the description.
        if (currentMode == LevelMode.adventure && !curLevelGenerationData.forceRunChallenges)
        {
            ShowRecommendedRating();
        }

        if (OnInitialized != null)
            OnInitialized();


    }

    /// <summary>
    /// Survival stores the tier's battle rating in normal_rating and, for tiers above 0, shows
    /// zombie attribute percent and mod counts. For example, levelModAmount 2 and
    /// superLevelModAmount 1 produce both phrases joined by ", ". Adventure appends the rating for
    /// the current difficulty to the stored description. Weekly levels leave the text unchanged.
    /// </summary>
    private void ShowRecommendedRating()
    {
        if (curLevelGenerationData.levelMode == LevelMode.survival)
        {
            int tier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
            curLevelGenerationData.normal_rating = GlobalSettings.SurvivalModeBattleRating(tier);
            if (tier > 0)
            {
                string zombieLevel = string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalzombieattributes, 100f * GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(Singleton<GlobalGameController>.Instance.currentSurvivalModeTier));
                string levelMods = string.Empty;
                if (levelData.levelModAmount > 0)
                {
                    levelMods = string.Format(Singleton<TextDatabase>.Instance.uielementData.randomLevelMods, levelData.levelModAmount);
                }
                if (levelData.superLevelModAmount > 0)
                {
                    if (levelData.levelModAmount > 0)
                        levelMods += ", ";
                    levelMods += string.Format(Singleton<TextDatabase>.Instance.uielementData.randomSuperLevelMods, levelData.superLevelModAmount);
                }
                LevelDescription.text = string.Format("{0}. {1}", zombieLevel, levelMods);
            }
            else
            {
                LevelDescription.text = string.Empty;
            }
        }
        else if (curLevelGenerationData.levelMode == LevelMode.adventure)
        {
            int rating = curLevelGenerationData.GetRating(currentDifficulty);
            LevelDescription.text = string.Format("{0}{1}: {2}", storedLevelDescription, Singleton<TextDatabase>.Instance.uielementData.recommendedbattlelevel, rating);
        }
    }

    /// <summary>
    /// Starts from the team rating. Survival with a non-empty deck, and adventure levels whose
    /// fixedDifficulty is solo, use the first slot's hero instead. Any exception while reading it
    /// falls back to the team rating. The number is coloured by the tag for how it compares with
    /// the level's rating.
    /// </summary>
    private void ShowHeroRating()
    {
        int heroRating = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.Rating;
        try
        {
            if (levelData.levelMode == LevelMode.survival && battleDeckList.Count > 0)
            {
                UI_Ark_HeroButton heroButton = battleDeckList[0].GetComponent<UI_Ark_HeroButton>();
                heroRating = heroButton.myHero.Rating;
            }
            else if (levelData.levelMode == LevelMode.adventure && levelData.fixedDifficulty == LevelDifficulty.solo)
            {
                UI_Ark_HeroButton heroButton = battleDeckList[0].GetComponent<UI_Ark_HeroButton>();
                heroRating = heroButton.myHero.Rating;
            }
        }
        catch
        {
            heroRating = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.Rating;
            Debug.LogError("Failed to get the hero rating from first battle deck item");
        }


        LevelRatingDegree degree = levelData.CompareLevelRatingToHeroRating(currentDifficulty, heroRating);
        chooseYourTeamText.text = string.Format("{0}:<color={1}>{2}</color>{3}", 
																						Singleton<TextDatabase>.Instance.uielementData.yourbattlelevel,
																						GlobalSettings.GetLevelRatingDegreeColorTag(degree), 
																						heroRating,
                                                                                        getRatingSuffix());
    }

    /// <summary>
    /// In adventure, the number of valid heroes picks the hint: exactly 1 gives the hero-story
    /// text, exactly 3 the elemental-story text, and any other count gives none. Each hint is
    /// prefixed by three spaces to set it apart from the rating.
    /// </summary>
    private string getRatingSuffix()
    {
        if (currentMode == LevelMode.survival)
        {
            return "   " + Singleton<TextDatabase>.Instance.uielementData.survivalinfo;
        }
        else if (currentMode == LevelMode.adventure)
        {
            if (curLevelGenerationData.validHeros.Count == 1)
            {
                return "   " + Singleton<TextDatabase>.Instance.uielementData.herostoryinfo;
            }
            else if (curLevelGenerationData.validHeros.Count == 3)
            {
                return "   " + Singleton<TextDatabase>.Instance.uielementData.elementalstoryinfo;
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// The true argument lets inactive children be found, so a shelf whose button object is hidden
    /// is still deselected.
    /// </summary>
    private void deselectAllPrebattleItems()
    {
        foreach (GameObject gameItemShelf in itemDeckList)
        {
            gameItemShelf.GetComponentInChildren<UIPreBattlePurchaseButtons>(true).deselectPrebattleItem();
        }
    }

    /// <summary>
    /// Rebuilds the shelves from the player's purchaseBeforeBattle list in order. Only unlocked
    /// entries are tracked in the three lists, so list index and child order under ItemPanel differ
    /// whenever a locked entry sits before an unlocked one.
    /// </summary>
    private void initItemPanel()
    {
        destroyAndClearList(itemDeckList, ItemPanel);
        prebattleitemList.Clear();
        prebattleItemPrices.Clear();
        for(int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle.Count; i++)
        {
            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle[i].isUnlocked)
            { 
                GameObject newGameitemShelf = GameObject.Instantiate(ItemPrefab, this.transform.position, this.transform.rotation);
                newGameitemShelf.transform.SetParent(ItemPanel.transform);
                newGameitemShelf.transform.localScale = Vector3.one;

                newGameitemShelf.GetComponentInChildren<UIPreBattlePurchaseButtons>().setItem(Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle[i]);
                prebattleitemList.Add(Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle[i]);
                prebattleItemPrices.Add(Singleton<GlobalGameController>.Instance.CurrentPlayer.purchaseBeforeBattle[i].Price);
                itemDeckList.Add(newGameitemShelf);
            }
            else
            {
                GameObject newGameitemShelf = GameObject.Instantiate(LockedItemPrefab);
                newGameitemShelf.transform.SetParent(ItemPanel.transform, false);
                // lock
            }
        }
    }

	//setup for battle deck with proper contents
    private void initBattleDeckPanel(DynamicLevelGenerationData data)
    {
        if (useHeroMode == UseHeroMode.canUseUnlockedHeroGradually)
        {
            BattleDeckImage.SetActive(false);
            BattleDeckPanel.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
        }
        else
        {
            BattleDeckImage.SetActive(true);
            BattleDeckPanel.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
        }
         
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        // if hero sequence is full, no need to initial more heroes
		int selectedHeroCount = 0;
        // A zero ID marks an empty slot in the saved sequence.
        for (int index = 0; index < player.currentSave.heroData.heroSequenceIDs.Length; index++)
        {
            var heroID = player.currentSave.heroData.heroSequenceIDs[index];
            if (heroID != 0)
			{
				selectedHeroCount++;
			}
        }
		
		// if the selected heros are < player hero count then make sure all 3 are filled
		if (selectedHeroCount < player.heroInventory.Heros.Count)
		{
            int[] newHeroSequenceIDs = new int[3];
            for (int index = 0; index < newHeroSequenceIDs.Length; index++)
            {
                if (index < player.currentSave.heroData.heroSequenceIDs.Length
                    && player.currentSave.heroData.heroSequenceIDs[index] != 0)
                {
                    newHeroSequenceIDs[index] = player.currentSave.heroData.heroSequenceIDs[index];
                }
                else
                {
                    newHeroSequenceIDs[index] = player.heroInventory.GetUnusedHeroId(newHeroSequenceIDs, (_id) => data.IsHeroValidForCurrentLevel(_id) && CustomMethods.FindIndexInArray(player.currentSave.heroData.heroSequenceIDs, _id) < 0);
                }
            }
            player.currentSave.heroData.heroSequenceIDs = newHeroSequenceIDs;
        }

        if (currentMode == LevelMode.survival)
		{
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.sTicketImage;
        }
        else if (currentMode == LevelMode.weekly)
        {
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.wTicketImage;
        }
        else
        {
            entryImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.vitImage;
        }

        if (useHeroMode == UseHeroMode.canUseUnlockedHeroGradually)
        {
            chooseYourTeamText.text = Singleton<TextDatabase>.Instance.uielementData.choosestartinghero; //changes text to choose sarting hero for energy survival mode
            maxBattleDeck = survivalModeBattleDeckSize;
        }
        else
        {
            chooseYourTeamText.text = Singleton<TextDatabase>.Instance.uielementData.chooseyourteam;
            maxBattleDeck = adventureModeBattleDeckSize;
        }

        // With no saved sequence, only the first saved hero is placed (if valid for the level).
        // Then empties are added until there are min(maxBattleDeck, heroes owned) slots in all,
        // and the result is saved at once.
        if (player.currentSave.heroData.heroSequenceIDs == null ||
            player.currentSave.heroData.heroSequenceIDs.Length == 0)
        {
            destroyAndClearList(battleDeckList, BattleDeckPanel);
            int i = 0;
            int heroID = player.currentSave.heroData.heros[i].id;
            string heroOwnerID = player.currentSave.heroData.heros[i].ownerId;

            if (data.IsHeroValidForCurrentLevel(heroID))
            {
                addToBattleDeck(heroID, i, heroOwnerID);
            }

            for (i = 1; i < maxBattleDeck && i < player.currentSave.heroData.heros.Count; i++) // skip the first hero 
            {
                addEmpty();
            }
            updatePlayerSave();

        }
        else
        {
            // Rebuilds heroSequence from saved IDs, keeping heroes that are valid for the level
            // and owned. A borrowed hero is kept only while borrowedHeroRemainingUse is above 0.
            // The loop below tops the sequence up to maxBattleDeck with unused valid heroes under
            // the same borrowed rule.
            destroyAndClearList(battleDeckList, BattleDeckPanel);
            player.heroSequence.heros.Clear();

            if (player.currentSave.heroData.heroSequenceIDs != null)
            {
                for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; i++)
                {
                    int heroID = player.currentSave.heroData.heroSequenceIDs[i];
                    if (data.IsHeroValidForCurrentLevel(heroID))
                    {
                        Hero hero = player.heroInventory.GetHero(heroID);
                        if (hero != null)
                        {
                            if (hero.IsBorrowed)
                            {
                                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                                {
                                    player.heroSequence.AddHero(hero);
                                }
                            }
                            else
                            {
                                player.heroSequence.AddHero(hero);
                            }
                        }
                    }
                }

                for (int i = player.heroSequence.heros.Count; i < maxBattleDeck; i++)
                {
                    Hero unUsedHero = player.heroInventory.GetUnusedHero(player.heroSequence.heros, (hId) => data.IsHeroValidForCurrentLevel(hId));

                    if (unUsedHero != null && !player.heroSequence.ContainsHero(unUsedHero))
                    {
                        if (unUsedHero.IsBorrowed)
                        {
                            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                            {
                                player.heroSequence.AddHero(unUsedHero);
                            }
                        }
                        else
                        {
                            player.heroSequence.AddHero(unUsedHero);
                        }
                    }
                }
            }

            // Makes up to maxBattleDeck slots. A valid hero gets a filled slot, or an empty one if
            // it is borrowed and out of uses. A missing or invalid hero gets an empty slot only
            // while the index is below the number of owned heroes. For example, with deck size 3
            // and two owned heroes both placed, no third slot is created. battleDeckIndex also
            // picks the saved powerup in addToBattleDeck.
            int battleDeckIndex = 0;
            for (int i = 0; i < maxBattleDeck; i++)
            {
                Hero hero = null;
                if (i < player.heroSequence.heros.Count)
                {
                    hero = player.heroSequence.heros[i];
                }

                if (battleDeckList.Count < maxBattleDeck) // fill gap
                {
                    if (hero != null && data.IsHeroValidForCurrentLevel(hero.ID))
                    {
                        if (hero.IsBorrowed)
                        {
                            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse > 0)
                            {
                                addToBattleDeck(hero.ID, battleDeckIndex, hero.ownerId);
                            }
                            else
                            {
                                addEmpty();
                            }
                        }
                        else
                        {
                            addToBattleDeck(hero.ID, battleDeckIndex, hero.ownerId);
                        }
                    }
                    else if (battleDeckIndex < player.currentSave.heroData.heros.Count)
                    {
                        addEmpty();
                    }

                    battleDeckIndex++;
                }
            }
        }

		
		// A hero chosen from the help badge window replaces the whole deck as slot 0. The flag is
		// cleared so this happens only once; pressBanner also clears it beforehand.
		if (SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem)
        {           
            destroyAndClearList(battleDeckList, BattleDeckPanel);

            addToBattleDeck(SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.CurrentHero.ID, 0, SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.CurrentHero.ownerId);
            SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem = false;
        }

		ShowHeroRating();
    }

    /// <summary>
    /// The slot is added to battleDeckList before setup, so list order matches the order of
    /// children under BattleDeckPanel.
    /// </summary>
    public void addEmpty()
    {
        GameObject battleDeckGameObject = GameObject.Instantiate(BattleDeckPrefab, this.transform.position, this.transform.rotation);
        battleDeckGameObject.transform.SetParent(BattleDeckPanel.transform);
        battleDeckList.Add(battleDeckGameObject);
        battleDeckGameObject.transform.localScale = Vector3.one;
        battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().setPowerup();
        battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().setEmpty();
    }

    /// <summary>
    /// index selects the entry in the saved powerupSequence. A non-negative entry that is within
    /// powerupsSaveData attaches that powerup; a negative entry, or an index past the sequence,
    /// sets Genre.none. For example, with sequence [2,-1] and three saved powerups, index 0 gets
    /// powerupsSaveData[2] and index 1 gets none. The hero panel is flagged as changed so it
    /// refreshes.
    /// </summary>
    public void addToBattleDeck(int id, int index, string ownerId)
    {
        GameObject battleDeckGameObject = GameObject.Instantiate(BattleDeckPrefab, this.transform.position, this.transform.rotation);
        battleDeckGameObject.transform.SetParent(BattleDeckPanel.transform);
        battleDeckList.Add(battleDeckGameObject);
        battleDeckGameObject.transform.localScale = Vector3.one;
        battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().loadHero(id, UI_HeroInformationPanel.infoType.battleDeck);
        if (index < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence.Length && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index] >= 0)
        {
            int powerupIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index];
            if(powerupIndex >= 0 && powerupIndex < (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count))
                battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[index]];
        }
        else
        {
            battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().myHero.powerupData = new PowerupMetaData(PowerUp.Genre.none);
        }
        if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
        {
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.battledeckWasChanged = true;
        }
        battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().setPowerup();
    }

    /// <summary>
    /// Destroys every child of BattleDeckPanel; battleDeckList is not cleared here.
    /// </summary>
    private void clearBattleDeckPanel()
    {
        foreach(Transform child in BattleDeckPanel.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the loot preview for a difficulty. Gold and gems come first, with amount 1 used
    /// only for their icons. Reward lists are laid out as normal stars, then elite stars, then
    /// challenge stars, and only lists for stars not yet earned are shown. Items are de-duplicated
    /// by ItemId, so the first source found sets an item's flags.
    /// </summary>
    public void initLootPanel(LevelDifficulty difficulty)
    {
        resetLootPanel();
		
		List<lootLocation> superRewardItemList = new List<lootLocation>();
		List<lootLocation> lootItemList = new List<lootLocation>();
        LevelPointProgressData data = curLevelPoint.LevelProgressData;

		Reward gold = new Reward(ItemType.gold, 1);
		Reward gems = new Reward(ItemType.gems, 1);
		
		lootItemList.Add(new lootLocation(Singleton<ItemPool>.Instance.RewardToItem(gold)));
		lootItemList.Add(new lootLocation(Singleton<ItemPool>.Instance.RewardToItem(gems)));
		
		switch (currentMode)
		{
			case LevelMode.adventure:
                tmrLoot.SetActive(false);
                switch (difficulty)
                {
                    case LevelDifficulty.normal:
						// data.n counts earned normal stars. For example, n = 1 and maxNormalStar
						// = 3 show the lists for star indexes 1 and 2 only.
						for(int i = data.n; i < levelData.starRatingParameters.maxNormalStar; i++)
						{
							RewardListData rList = levelData.starRatingParameters.rewards[i];
							foreach (Reward tmpR in rList.rewardList)
							{
								Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(tmpR);
								if (tmpItem != null)
								{                                    
                                    if(!lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
                                    {
                                        if (tmpItem is PowerupStone || tmpItem is SoulStone)
                                        {
                                            lootItemList.Add(new lootLocation(tmpItem, i));
                                        }
                                        else
                                        {
                                            lootItemList.Add(new lootLocation(tmpItem));
                                        }
                                    }

								}
							}
						}									
                        break;
					case LevelDifficulty.elite:
						// Elite lists begin after the normal ones. With maxNormalStar 3,
						// maxEliteStar 1 and data.e 0, this reads list 3; challenge lists follow
						// from index 4, skipping the data.c already earned.
						for(int i = levelData.starRatingParameters.maxNormalStar + data.e; i < levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar ; i++)
						{
							RewardListData rList = levelData.starRatingParameters.rewards[i];
							foreach (Reward tmpR in rList.rewardList)
							{
								Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(tmpR);
								if (tmpItem != null)
								{									
									if(!lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
									{					
										if (tmpItem is PowerupStone || tmpItem is SoulStone)
										{                                            
											lootItemList.Add(new lootLocation(tmpItem, true, false));
										}
										else
										{
											lootItemList.Add(new lootLocation(tmpItem));
										}
                                    }
								}
							}
						}
						
						for(int i = levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar + data.c; i < levelData.starRatingParameters.maxNormalStar + levelData.starRatingParameters.maxEliteStar + levelData.starRatingParameters.maxChallengeStar ; i++)
						{
							RewardListData rList = levelData.starRatingParameters.rewards[i];
							foreach (Reward tmpR in rList.rewardList)
							{
								Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(tmpR);
								if (tmpItem != null)
								{									
									if(!lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
									{					
										if (tmpItem is PowerupStone || tmpItem is SoulStone)
										{                                            
											lootItemList.Add(new lootLocation(tmpItem, false, true));
										}
										else
										{                                            
                                            lootItemList.Add(new lootLocation(tmpItem));
										}
                                    }
								}
							}
						}
						
						// Once every elite star is earned, reward lists at index 3 and above still
						// add their must-drop items, so those stay visible after the star rewards
						// themselves are gone.
						if(data.e >= levelData.starRatingParameters.maxEliteStar)
						{
							for(int i = 0; i < levelData.starRatingParameters.rewards.Count; i++)
							{
								if (i >= 3)
								{
									List<Reward> rList = levelData.starRatingParameters.rewards[i].rewardList;
									foreach (Reward r in rList)
									{
										ZombieRollerz.Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(r);
										if (tmpItem != null && r.IsRewardMustDrop() && !lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
										{
											lootItemList.Add(new lootLocation(tmpItem));
										}
									}
								}
							}
						}
						
                        break;
                    // The badge depends on the hero in slot 0, which is why replaceSelectedWith
                    // rebuilds the loot in solo mode.
                    case LevelDifficulty.solo:
                        //show hero badges on Loot panel
                        if (battleDeckList.Count > 0)
                        {
                            Hero heroInSoloMode = battleDeckList[0].GetComponent<UI_Ark_HeroButton>().myHero;
                            if (!heroInSoloMode.HasFinishedSoloLevel(curLevelPoint.id))
                            {
                                BadgeItem heroBadge = new BadgeItem(heroInSoloMode.ID);
                                lootItemList.Add(new lootLocation(heroBadge));
                            }
                        }

                        foreach (Reward tmpR in levelData.starRatingParameters.superRewards)
                        {                            
                            Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(tmpR);
                            if (tmpItem != null)
                            {
                                if (!lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
                                {
                                    if (tmpItem is PowerupStone || tmpItem is SoulStone)
                                    {
                                        lootItemList.Add(new lootLocation(tmpItem, true, false));
                                    }
                                    else
                                    {
                                        lootItemList.Add(new lootLocation(tmpItem));
                                    }
                                }
                            }
                        }

                        break;
                }
			break;

			case LevelMode.survival:
                tmrLoot.SetActive(false);
                break;

			// Shows the level's super rewards, then looks up tomorrow's reward using the day after
			// the current server date (DayOfYear + 1).
			case LevelMode.weekly:
				var tmpRList = levelData.starRatingParameters.superRewards;

				foreach (Reward tmpR in tmpRList)
				{
					ZombieRollerz.Item tmpItem = Singleton<ItemPool>.Instance.RewardToItem(tmpR);
					if(tmpItem != null && !lootItemList.Exists(x => x.myItem.ItemId == tmpItem.ItemId))
					{
						lootItemList.Add(new lootLocation(tmpItem));
                    }
				}

				tmrLoot.SetActive(true);

                if (Singleton<GlobalGameController>.Instance.CurrentWeeklyLevelManager != null)
                {
                    WeeklyLevelManager weeklyLevelManager = Singleton<GlobalGameController>.Instance.CurrentWeeklyLevelManager;

                    var date = GlobalGameController.startDateTime + Singleton<PlayFabManager>.Instance.currentServerTime;
                    int dayOfYear = date.DayOfYear + 1;
                    Reward heroStoneReward = weeklyLevelManager.GetHeroStoneRewardOfTheDay(dayOfYear);

                    Reward puStoneReward = weeklyLevelManager.GetPuStoneRewardOfTheDay(dayOfYear);
                    Sprite tmrLootSprite = null;
                    // A hero-stone reward takes precedence over a powerup-stone reward. A hero
                    // that isn't available is replaced by the next available one, and param_1 is
                    // rewritten with the chosen id before the item is built. When neither reward
                    // exists, the icon gets a null sprite.
                    if (heroStoneReward.myRewardType != ItemType.none)
                    {
                        int heroId = 0;
                        if (int.TryParse(heroStoneReward.param_1, out heroId) && !Singleton<HeroPool>.Instance.HasAvailableHero(heroId))
                        {
                            heroId = Singleton<HeroPool>.Instance.GetNextAvailableHeroId(heroId);
                        }
                        heroStoneReward.param_1 = heroId.ToString();

                        tmrLootSprite = Singleton<ItemPool>.Instance.RewardToItem(heroStoneReward).GetIconSprite();
                        tomorrowTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.weeklyTomorrowTooltip, Singleton<ItemPool>.Instance.RewardToItem(heroStoneReward).GetDisplayName());

                    }
                    else if (puStoneReward.myRewardType != ItemType.none)
                    {
                        tmrLootSprite = Singleton<ItemPool>.Instance.RewardToItem(puStoneReward).GetIconSprite();
                        tomorrowTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.weeklyTomorrowTooltip, Singleton<ItemPool>.Instance.RewardToItem(puStoneReward).GetDisplayName());
                    }


                    tmrLoot.transform.Find("icon").GetComponent<Image>().sprite = tmrLootSprite;
                }

                break;
		}

        // Sorted in descending order, because the comparison passes y before x.
        lootItemList.Sort((x, y) => { return y.myItem.CompareTo(x.myItem); });
        superRewardItemList.Sort((x, y) => { return y.myItem.CompareTo(x.myItem); });

        foreach (lootLocation loot in lootItemList)
        {
            GameObject newGameObject = Instantiate(imageTemplate);
            newGameObject.transform.SetParent(lootPanel);
            newGameObject.transform.localScale = Vector3.one;
            // Badges show their DisplayName as the tooltip, while every other item uses
            // getDescription.
            if (loot.myItem.Type != ItemType.badge)
            {
                newGameObject.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(loot.myItem.GetIconSprite(), loot.getDescription());
            }
            else
            {
                newGameObject.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(loot.myItem.GetIconSprite(), loot.myItem.DisplayName);
            }
        }
    }

    private void resetLootPanel()
    {
        foreach (Transform child in lootPanel)
        {
            Destroy(child.gameObject);
        }
    }
	
	
	/// <summary>
	/// In adventure it also writes the difficulty into levelData.fixedDifficulty, which
	/// ShowHeroRating reads to detect solo. Only elite levels with challenges get items: an elite
	/// summary first, then one item per challenge that resolves to an instance.
	/// </summary>
	public void initChallengePanel(LevelDifficulty difficulty)
    {
		resetChallengePanel();
        switch (currentMode)
        {
            case LevelMode.adventure:
                levelData.fixedDifficulty = difficulty;

                if (difficulty == LevelDifficulty.elite && levelData.challengeDataList.Count > 0)
				{
                    GameObject levelInfoGameObject = Instantiate(ChallengeItemPrefab);
                    levelInfoGameObject.transform.SetParent(ChallengesPanel.transform, false);
                    levelInfoGameObject.transform.localScale = Vector3.one;
                    levelInfoGameObject.GetComponent<UI_PreAndPostBattleChallengeItem>().SetElite(curLevelPoint.LevelProgressData);

                    for (int i = 0; i < levelData.challengeDataList.Count; i++)
                    {
                        LevelChallengeData challengeData = levelData.challengeDataList[i];
                        LevelChallenge challenge = LevelChallenge.GetChallengeInstance(challengeData);
						
						if (challenge != null)
						{
							levelInfoGameObject = Instantiate(ChallengeItemPrefab);
							levelInfoGameObject.transform.SetParent(ChallengesPanel.transform, false);
							levelInfoGameObject.transform.localScale = Vector3.one;
							levelInfoGameObject.GetComponent<UI_PreAndPostBattleChallengeItem>().SetObjective(challenge, curLevelPoint.LevelProgressData);
						}
					}
				}
				break;
				
			case LevelMode.survival:
				break;
				
			case LevelMode.weekly:
				break;
		}
	}
	
	/// <summary>
	/// Only children carrying the challenge item component are destroyed, so any other child of
	/// ChallengesPanel stays in place.
	/// </summary>
	private void resetChallengePanel()
    {
        foreach (Transform child in ChallengesPanel.transform)
        {
			if (child.GetComponent<UI_PreAndPostBattleChallengeItem>() != null)
			{
				 Destroy(child.gameObject);
			}
        }
    }

    /// <summary>
    /// Destroys every panel child (including children not in the list), then any listed object
    /// still alive, then empties the list. Destroy is deferred to the end of the frame, so the old
    /// objects still exist until then.
    /// </summary>
    public void destroyAndClearList(List<GameObject> theList, GameObject thePanel)
    {
        foreach (Transform child in thePanel.transform)
        {
            Destroy(child.gameObject);
        }

        if (theList != null)
        {
            foreach (GameObject child in theList)
            {
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
            theList.Clear();
        }
        else
        {
            theList = new List<GameObject>();
        }
    }
  
    /// <summary>
    /// Swaps the first slot holding selectedHeroID to newHero, keeping that slot's powerup. It then
    /// saves and rebuilds heroSequence from the saved IDs; IDs for which GetHero returns null are
    /// skipped. Solo loot is rebuilt because its badge follows slot 0.
    /// </summary>
    public void replaceSelectedWith(Hero newHero)
    {
        foreach (GameObject battleDeckGameObject in battleDeckList)
        {
            if (battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().myHero.ID == selectedHeroID)
            {

                PowerupMetaData powerup = battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().myHero.powerupData;
                
                battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().loadHero(newHero.ID, UI_HeroInformationPanel.infoType.battleDeck);
                battleDeckGameObject.GetComponent<UI_Ark_HeroButton>().setPowerup(powerup);
                if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
                {
                    SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
                    SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.battledeckWasChanged = true;
                }
                break;
            }
        }
        updatePlayerSave();

        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Clear();
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs.Length; i++)
        {
            int heroID = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[i];
            Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(heroID);
            if (hero != null)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Add(hero);
            }
        }

        if (currentDifficulty == LevelDifficulty.solo)
        {
            initLootPanel(LevelDifficulty.solo); //refresh the badge on Loot panel
        }

		ShowHeroRating();
    }

    /// <summary>
    /// Skipped in gradual-unlock mode, so a solo or starting-hero pick never overwrites the saved
    /// team. It writes two parallel arrays: hero ID or 0, and the powerup's index in
    /// powerupsSaveData or -1. For example, slot 0 holding hero 7 with powerupsSaveData[1] and the
    /// rest empty gives IDs [7,0,0] and powerups [1,-1,-1].
    /// </summary>
    public void updatePlayerSave()
    {
        if (useHeroMode != UseHeroMode.canUseUnlockedHeroGradually)
        {
            Hero[] newHeroArray = createHeroArray();
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs = new int[newHeroArray.Length];
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence = new int[newHeroArray.Length];

            for (int i = 0; i < newHeroArray.Length; i++)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[i] = 0;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[i] = -1;
                if (newHeroArray[i] != null)
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs[i] = newHeroArray[i].ID;
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupSequence[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.IndexOf(newHeroArray[i].powerupData);
                }
            }
        }
    }

    /// <summary>
    /// Slot i maps to array index i; slots whose hero has a null Name (empty buttons) stay null.
    /// </summary>
    public Hero[] createHeroArray()
    {
        Hero[] heroArray = new Hero[3];

        for (int i = 0; i < battleDeckList.Count; i++)
        {
            if (battleDeckList[i].GetComponent<UI_Ark_HeroButton>().myHero.Name != null)
            {
                heroArray[i] = battleDeckList[i].GetComponent<UI_Ark_HeroButton>().myHero;
            }
        }

        return heroArray;
    }

    /// <summary>
    /// Mutes the banner sound unless elite or solo can be reached. It hides the elite or solo
    /// pieces for any difficulty that can't be reached, overriding what the calling set*Mode just
    /// switched on.
    /// </summary>
    public void setBanners()
    {
        topBannerAudio.muteAudio = true;
        if (curLevelPoint.DynamicLevelData.supportEliteDifficulty
            && curLevelPoint.LevelProgressData.isUnlockElite
            && currentMode == LevelMode.adventure)
        {
            topBannerAudio.muteAudio = false;
        }
        else
        {
            EliteSkull.SetActive(false);
            EliteShortBanner.SetActive(false);
            EliteLongBanner.SetActive(false);
        }

        if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportEliteDifficulty && currentMode == LevelMode.adventure)
        {
            topBannerAudio.muteAudio = false;
        }
        else
        {
            SoloHelmet.SetActive(false);
            SoloShortBanner.SetActive(false);
            SoloLongBanner.SetActive(false);
        }
    }

    /// <summary>
    /// Cycles difficulty: normal goes to elite only when elite can be reached, elite goes to solo
    /// if reachable and otherwise back to normal, and solo goes to normal. The help-window flag is
    /// cleared first so the rebuilt deck isn't replaced by the help hero.
    /// </summary>
    public void pressBanner()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.didPressHelpWindowItem = false;
        switch (currentDifficulty)
        {
            case LevelDifficulty.normal:
                if (curLevelPoint.DynamicLevelData.supportEliteDifficulty
                    && curLevelPoint.LevelProgressData.isUnlockElite
                    && currentMode == LevelMode.adventure)
                {
                    setEliteMode(true);
                }
                break;
            case LevelDifficulty.elite:
                if (curLevelPoint.LevelProgressData.isUnlockSolo && levelData.supportEliteDifficulty && currentMode == LevelMode.adventure)
                {
                    setSoloMode(true);
                }
                else
                {
                    setNormalMode(true);
                }
                break;
            case LevelDifficulty.solo:
                    setNormalMode(true);
                break;
        }
    }

    /// <summary>
    /// With initPanels true, challenges are rebuilt before the deck so fixedDifficulty is already
    /// elite when initBattleDeckPanel calls ShowHeroRating. Loot and recommended rating are
    /// refreshed either way.
    /// </summary>
    public void setEliteMode(bool initPanels)
    {
        EliteLongBanner.SetActive(true);
        SoloLongBanner.SetActive(false);
        EliteShortBanner.SetActive(false);
        SoloShortBanner.SetActive(true);

        EliteSkull.SetActive(true);
        SoloHelmet.SetActive(false);
        setBanners();

        soloScrollview.SetActive(false);
        useHeroMode = curLevelPoint.DynamicLevelData.useHeroMode;
        BG.sprite = eliteBG;
        currentDifficulty = LevelDifficulty.elite;
        if (initPanels)
        {           
			initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }

		initLootPanel(currentDifficulty);
		ShowRecommendedRating();
    }

    /// <summary>
    /// Forces gradual-unlock mode, so the rebuilt deck uses survivalModeBattleDeckSize and
    /// updatePlayerSave leaves the saved team untouched while solo is active.
    /// </summary>
    public void setSoloMode(bool initPanels)
    {
        EliteLongBanner.SetActive(true);
        SoloLongBanner.SetActive(true);
        EliteShortBanner.SetActive(false);
        SoloShortBanner.SetActive(false);

        EliteSkull.SetActive(false);
        SoloHelmet.SetActive(true);
        setBanners();

        soloScrollview.SetActive(true);
        BG.sprite = soloBG;
        currentDifficulty = LevelDifficulty.solo;

        useHeroMode = UseHeroMode.canUseUnlockedHeroGradually;
        if (initPanels)
        {  
			initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }

		initLootPanel(currentDifficulty);
		ShowRecommendedRating();
    }

    /// <summary>
    /// Restores the level's own hero-usage mode, undoing what setSoloMode forced.
    /// </summary>
    public void setNormalMode(bool initPanels)
    {
        EliteLongBanner.SetActive(false);
        SoloLongBanner.SetActive(false);
        EliteShortBanner.SetActive(true);
        SoloShortBanner.SetActive(true);

        EliteSkull.SetActive(false);
        SoloHelmet.SetActive(false);
        setBanners();

        soloScrollview.SetActive(false);
        useHeroMode = curLevelPoint.DynamicLevelData.useHeroMode;
        BG.sprite = normalBG;
        currentDifficulty = LevelDifficulty.normal;
        if (initPanels)
        {
			initChallengePanel(currentDifficulty);
            initBattleDeckPanel(levelData);
        }
		
		initLootPanel(currentDifficulty);
		ShowRecommendedRating();

    }

    /// <summary>
    /// Opens the help window for the first pool item of the matching ticket type; adventure levels,
    /// or a missing ticket item, do nothing.
    /// </summary>
    public void OnTicketHelpButtonClicked()
    {
        if (levelData.levelMode == LevelMode.survival)
        {
            var ticket = Singleton<ItemPool>.Instance.items.Find(itm => itm.Type == ItemType.survivalTicket);
            if (ticket != null)
            {
                SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(ticket);
            }
        }
        else if (levelData.levelMode == LevelMode.weekly)
        {
            var ticket = Singleton<ItemPool>.Instance.items.Find(itm => itm.Type == ItemType.weeklyTicket);
            if (ticket != null)
            {
                SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(ticket);
            }
        }
    }

    /// <summary>
    /// Tier 1 is always open, and each further tier opens one step above the best tier reached. For
    /// example, survivalMaxTier 4 leaves tier 5 open and locks tier 6.
    /// </summary>
    private bool IsSurvivalTierLocked(int tier)
    {
        if (tier == 1)
        {
            return false;
        }

        return tier > Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.survivalMaxTier + 1;
    }

    /// <summary>
    /// Rejects locked tiers with a logged error and no other change. Otherwise it stores the tier
    /// globally and in the save, sets the bonus text (a multiplier of 0.25 shows "+25%", tier 1
    /// shows nothing), updates zombie attributes and mod counts, refreshes both rating texts and
    /// re-enables Fight, which init may have disabled.
    /// </summary>
    public void OnSurvivalModeTierChanged(int tier)
    {
        if (IsSurvivalTierLocked(tier))
        {
            Debug.LogErrorFormat("Failed to update the survival mode tier to {0}. The tier is still locked.", tier);
            return;
        }

        Singleton<GlobalGameController>.Instance.currentSurvivalModeTier = tier;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastSurvivalModeTier = tier;

        if (tier > 1)
            survivalRewardMultiplier.text = string.Format("+{0:0}%", GlobalSettings.SurvivalModeRewardMultiplier(tier) * 100);
        else
            survivalRewardMultiplier.text = string.Empty;

        curLevelGenerationData.extraZombieAttributeMultiplier = GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(tier);
        levelData.levelModAmount = GlobalSettings.SurvivalModeLevelModAmount(tier);
        levelData.superLevelModAmount = GlobalSettings.SurvivalModeSuperLevelModAmount(tier);

        ShowRecommendedRating();
        ShowHeroRating();

        setFightButtonInteractable(true);
    }
	
	/// <summary>
	/// Greyscale 0 gives full colour when the button can be pressed, and 1 turns it fully grey when
	/// it can't.
	/// </summary>
	public void setFightButtonInteractable(bool _value)
	{
		fightButton.interactable = _value;
		if(_value == true)
		{
			foreach(UIToggleImageGreyScale i in fightButtonGreyscaleList)
			{
				i.SetGreyScale(0f);
			}
		}
		else
		{
			foreach(UIToggleImageGreyScale i in fightButtonGreyscaleList)
			{
				i.SetGreyScale(1f);
			}
		}
	}
}

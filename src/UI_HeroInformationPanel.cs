/*
 * Drives the hero detail screen: setHero loads a Hero into the panel and fills its name, stars,
 * element, skill slots, XP bar, soul-stone and badge progress, while the tab handlers switch
 * between the ability, potion (level-up) and evolve groups. Potion presses apply XP locally at
 * once, animate the bar and collect uses in usedPotionRecord, which goes up in one batch when the
 * panel hides or before an evolve. An evolve waits for that upload, then for the server purchase,
 * before EvolveHero refreshes the view. Level-ups and evolves raise static events for other
 * screens, and Update lets the player spin the 3D hero model by dragging while the panel is shown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using ZombieRollerz;

public class UI_HeroInformationPanel : UI_Panel
{
    /// <summary>
    /// Written only by setUpdateView; pressUpgradeButton reads it to toggle between the stat
    /// preview and the plain ability view.
    /// </summary>
    public bool isInUpgradeView { get; set; }
    /// <summary>
    /// Chooses which state of the use button setPanel applies.
    /// </summary>
    public enum infoType { battleDeck, recruited, unlocked, hidden }


    public TextMeshProUGUI heroName;
    public TextMeshProUGUI heroLevel;

    public TextMeshProUGUI subPanelText;
    public Text heroDescription;

    [Header("Element and Rarity")]
    public Image elementAndStarBackground;
    public Transform starPanel;
    public GameObject starPrefab;
    public RectTransform heroImage;

    public Image bgTabImage;

    public UI_NoticeDot skinNoticeDot;

    [Header("Stat Texts")]
    public TextMeshProUGUI usableSkillPointsText;
    public TextMeshProUGUI progressBarText;
    public Image progressBar;
    public TextMeshProUGUI numHeroStonesText;
    public Image stoneProgressImage;
    public Image stoneProgressBar;
    public Image badgeProgressImage;
    public Image badgeProgressBar;
    public TextMeshProUGUI numBadgesText;
    public Text battlePowerText;

    /// <summary>
    /// Collected once in Awake, including inactive children, and driven together by initStatGroup
    /// and setUpdateView.
    /// </summary>
    private UI_UpgradeStatValue[] statValues;

    /// <summary>
    /// The XP value the bar currently shows; it lags behind CurrentHero.CurXP while
    /// animateProgressBar is tweening toward it.
    /// </summary>
    float expDisplayValue;
    /// <summary>
    /// Kept so that OnXPButtonPressed can stop a running tween before it starts the next one.
    /// </summary>
    Coroutine xpProgressBarCoroutine = null;
    UIAnimationLogic usableApAnim;
    UIToggleImageGreyScale[] resetButtonGreyScales;

    [Header("BallModifier")]
    public Image ballModifierButtonImage;
    public Image ballModifierImage;
    public TextMeshProUGUI ballModifierText;
	public Transform ballModifierLevelDiamonds;
    private String ballModifierDescription;

    [Header("Ability")]
    public Image abilityButtonImage;
    public Image abilityImage;
    public TextMeshProUGUI abilityText;
	public Transform abilityLevelDiamonds;
    private String abilityDescription;

    public Text skillchangehintText = null;

    [Header("PassiveI")]
    public Image passiveIButtonImage;
    public Image passiveIImage;
    public TextMeshProUGUI passiveIText;
	public Transform passiveILevelDiamonds;
    private String passiveIDescription;

    [Header("PassiveII")]
    public Image passiveIIButtonImage;
    public Image passiveIIImage;
    public TextMeshProUGUI passiveIIText;
	public Transform passiveIILevelDiamonds;
    private String passiveIIDescription;

    [Header("Buttons")]
    public Button upgradeButton;
    public Button evolveButton;
    public Button evolveButtonUninteractable;
    public Button useButton;
    public Button closeButton;
    public Button borrowButton;
    public Button autoSpButton;
    public Button resetSpButton;
    public Button skinButton;
    
    public Button tab_AbilityButton;
    public Button tab_PotionButton;
    public Image xpTab;
    public Image abilityTab;

    public Sprite tabOn;
    public Sprite tabOff;

    [Header("Button Text")]
    public TextMeshProUGUI upgradeButtonText;
    public TextMeshProUGUI useButtonText;
    public TextMeshProUGUI toggleSpHintButtonText;

    [Header("Evolution")]
    public TextMeshProUGUI coinText;
    public Image stoneImage;
    public TextMeshProUGUI stoneText;
    public Image evolveBG;

    /// <summary>
    /// Filled by showEvolveGroup with each stat's current value and its value after one more tier.
    /// </summary>
    public evolutionStat eStat_battlePower;
    public evolutionStat eStat_maxLevel;
    public evolutionStat eStat_health;
    public evolutionStat eStat_attack;
    public evolutionStat eStat_magic;

    [Header("Groups")]
    public Transform statGroup;
    public Transform potionGroup;
    public Transform evolveGroup;
    public Transform abilityGroup;

    public Transform progressGroup;
    public Transform elementGroup;
    public Transform tabGroup;
    public Transform badgeGroup;

    [Header("Prefab")]
    public GameObject potionPrefab;

    [Header("ElementObjects")]
    public GameObject fireElement;
    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;

	public GameObject skillPointBadgeAnimator = null;
    
    [HideInInspector]
    public int heroID;
    [HideInInspector]
    public PowerUp.Genre genre;

    [HideInInspector]
    public bool inLvluporEvolve;

    /// <summary>
    /// Potion uses not yet uploaded, one entry per item id with a summed amount; entries are
    /// created with an empty instanceId that UploadXpPotionData fills in.
    /// </summary>
    private List<ItemMetaData> usedPotionRecord = new List<ItemMetaData>();
    /// <summary>
    /// The batch actually handed to the server call, built from usedPotionRecord so that the live
    /// record can be cleared first.
    /// </summary>
    private List<ItemMetaData> tempUsePotionRecord = new List<ItemMetaData>();

    /// <summary>
    /// The last hero level the panel has handled; after each potion a change in CurrentHero.Level
    /// against this value marks a level-up.
    /// </summary>
    private int currentLevel;
    /// <summary>
    /// Counts level-up sequences since the panel was last hidden; the first one plays a different
    /// animation.
    /// </summary>
    private int levelupTimes;
    /// <summary>
    /// Levels and tiers gained in this session, fed to the stat preview; setUpdateView(false) sets
    /// both back to zero.
    /// </summary>
    private int upgradedLevelAmount;
    private int evolvedTierAmount;

    public bool initializedPotionGroup;
    private bool initializedEvolveGroup;

    /// <summary>
    /// Looked up in setHero; soulStoneMetaData stays null when the player owns none of this hero's
    /// stones, which SoulStoneAmount and updateHeroStoneText read as zero.
    /// </summary>
    private SoulStone currentHeroSoulStone;
    private ItemMetaData soulStoneMetaData;

    /// <summary>
    /// CurXP captured in setHero, before any potion of this session, and sent along with the potion
    /// batch.
    /// </summary>
    private int tempXp;

    /// <summary>
    /// Tween state for animateProgressBar: while prevTimerValue is below totalTimerValue a tween
    /// was cut off, and the next one resumes from that point.
    /// </summary>
    private float prevTimerValue = 0.125f;
    private float totalTimerValue = 0.125f;
    /// <summary>
    /// Added to the tween speed factor each frame, so a tween runs a little faster every frame.
    /// </summary>
    private float acceleration = 0.005f;

    #region UI Controls
    [Header("UI Controls")]
    public bool canDrag = true;
	/// <summary>
	/// Caps the horizontal drag distance that feeds the rotation speed.
	/// </summary>
	public float maxDragMagnitude;
	public float dragMultiplier = 0.05f;

	/// <summary>
	/// Screen position where the current drag began; dragDiff is measured from it, not from the
	/// previous frame.
	/// </summary>
	Vector3 startPosition = new Vector3();
	bool isDragging = false;
	Vector3 dragDiff = new Vector3();

	/// <summary>
	/// Spins the model only while the panel foreground is shown and canDrag is set; canDrag is
	/// cleared during level-up and evolve animations.
	/// </summary>
	private void Update()
    {
        if (foreground.activeSelf)
        {
            if (canDrag)
            {
                // Mouse path: a press records the start, and the offset is updated while the
                // button is held.
                if (!Input.touchSupported)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        startPosition = Input.mousePosition;
                        isDragging = true;
                    }

                    if (isDragging)
                    {
                        // The release frame still updates the offset, so dragging stops one frame
                        // after the button goes up.
                        if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
                        {
                            dragDiff = Input.mousePosition - startPosition;
                        }
                        else
                        {
                            isDragging = false;
                        }
                    }
                }
                else if (Input.touchSupported)
                {
                    // Touch path uses only the first touch; with no touches the drag ends.
                    if (Input.touchCount >= 1)
                    {
                        TouchPhase phase = Input.GetTouch(0).phase;
                        if (phase == TouchPhase.Began)
                        {
                            startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                            isDragging = true;
                        }

                        if (isDragging)
                        {
                            // Every listed phase updates the offset the same way, so the switch
                            // only filters which phases count.
                            switch (phase)
                            {
                                case TouchPhase.Began:
                                case TouchPhase.Stationary:
                                case TouchPhase.Moved:
                                case TouchPhase.Canceled:
                                case TouchPhase.Ended:
                                    dragDiff = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0) - startPosition;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        isDragging = false;
                    }
                }

                if (isDragging)
                {
                    // Speed follows distance: the Y angle drops by the clamped offset times
                    // dragMultiplier each frame, so with maxDragMagnitude 100 a 200-pixel drag
                    // turns 100 × 0.05 = 5 degrees per frame for as long as it is held.
                    SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation = Quaternion.Euler(SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation.eulerAngles - new Vector3(0, Mathf.Clamp(dragDiff.x, -maxDragMagnitude, maxDragMagnitude) * dragMultiplier, 0));
                }
            }
        }
    }
    #endregion

    public bool isMine = true;

    /// <summary>
    /// The events are static, so they are bound only while the panel is enabled and released again
    /// in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked += this.UI_HelpWindowItem_OnHelpWindowItemClicked;
        UI_SkillCardPanel.OnSkillChanged += this.OnSkillChanged;
    }

    private void OnDisable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked -= this.UI_HelpWindowItem_OnHelpWindowItemClicked;
        UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;

        UI_SkillCardPanel.OnSkillChanged -= this.OnSkillChanged;
    }
    private void Awake()
    {
        // Passing true also collects the stat rows that start inactive.
        this.statValues = this.GetComponentsInChildren<UI_UpgradeStatValue>(true);
        this.resetButtonGreyScales = this.resetSpButton.GetComponentsInChildren<UIToggleImageGreyScale>(true);
    }

    /// <summary>
    /// Opening a help window closes this panel, which also uploads pending potion use through
    /// hidePanel.
    /// </summary>
    private void UI_HelpWindowItem_OnHelpWindowItemClicked()
    {
        this.hidePanel();
    }

    public Hero CurrentHero { get; set; }

    /// <summary>
    /// Sends the batched potion uses together with tempXp, which is set only in setHero. In offline
    /// mode it calls back success at once and the record is kept.
    /// </summary>
    void UploadXpPotionData(Action<bool> callback)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            callback?.Invoke(true);
            return;
        }

        // The previous batch is dropped here, before the new one is built.
        tempUsePotionRecord.Clear();

        if (usedPotionRecord.Count > 0)
        {
            foreach(ItemMetaData imd in usedPotionRecord)
            {
                // Records were created with an empty instanceId in OnXPButtonPressed; the player's
                // inventory entry supplies the real one.
                ItemMetaData metaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemMetaDataByItemId(imd.id);
                if(metaData != null)
                {
                    imd.instanceId = metaData.instanceId;
                }
                tempUsePotionRecord.Add(imd);
            }
            // Clearing before the server call means a later hidePanel or evolve does not send the
            // same uses again.
            usedPotionRecord.Clear();
            Singleton<CommunicationController>.Instance.StartHeroDataTransfer(null);

            // Sends the batch with the XP the hero had in setHero; the callback receives the
            // server's result.
            Singleton<PlayFabManager>.Instance.HeroUseXpPotions(CurrentHero, tempUsePotionRecord, tempXp, callback);
        }
        else
        {
            // With nothing recorded, the full hero data is uploaded instead and the callback is
            // not invoked; OnEvolveButtonPressed only comes here when records exist.
            UploadHeroData();
        }
    }

    void UploadHeroData()
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            return;
        }
        // Refreshes the save's hero metadata from the live heroes, then uploads it as JSON under
        // the key "hero".
        Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateHeroMetaDataFromHeros();
        Dictionary<string, string> newData = new Dictionary<string, string>();
        newData.Add("hero", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData));
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(newData);
    }

    public void openBorrowedSkill(int index)
    {
        if(CurrentHero.Skills.Length <4 || CurrentHero.Skills[index].Equals(HeroSkilData.None))
        {
            return;
        }

        if (String.IsNullOrEmpty(CurrentHero.Skills[index].id))
        {
            return;
        }

        SingleInstance<UI_SkillCardPanel>.Instance.loadBorrowedSkill(CurrentHero.Skills[index].id, CurrentHero.Skills[index].level);
        SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
    }

    public void pressBallModifierButton()
    {
        // Borrowed heroes, or any hero once overrideBorrowFlag is set, only show a read-only skill
        // card instead of the skill editor.
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(0);
            return;
        }
        
        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelBallMod(this.CurrentHero);
    }

    public void pressSkillButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(1);
            return;
        }
        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelSkill(this.CurrentHero);
    }

    public void pressPassiveIButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(2);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelPassive(this.CurrentHero);
    }

    public void pressPassiveIIButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(3);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelPassive(this.CurrentHero);
    }

    public void pressUseButton()
    {
        // Starts the battle-deck swap for this hero and closes the panel, which also uploads
        // pending potion use.
        SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.beginReplacingBattleDeck(this.heroID, this.genre);
        this.hidePanel();
    }

    public void pressAbilitiesButton()
    {
        showAbilityGroup();
        this.setUpdateView(false);
    }

    public void pressPotionButton()
    {

        // At the level cap with a tier still left, the evolve view replaces the potions.
        if (CanHeroEvolve())
        {
            initEvolveGroup();
        }
        else
        {
            initPotionGroup();

            // At top tier and top level the potion buttons are built and then removed again, so no
            // potion can be used.
            if (isHeroMaxed())
            {
                foreach (Transform child in this.potionGroup)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    public void pressUpgradeButton()
    {
        // A second press while the preview is shown goes back to the plain ability view.
        if (isInUpgradeView)
        {
            showAbilityGroup();
            setUpdateView(false);
        }
        else
        {
            if (CanHeroEvolve())
            {
                initEvolveGroup();
            }
            else
            {
                initPotionGroup();

                if (isHeroMaxed())
                {
                    foreach (Transform child in this.potionGroup)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    public bool isHeroMaxed()
    {
        // Since reaching this test needs Level at MaxLevel, CanHeroEvolve is false only when Tier
        // has reached MaxTier, so maxed means top tier and level cap.
        if(!CanHeroEvolve() && CurrentHero.Level == CurrentHero.MaxLevel)
        {
            return true;
        }
        return false;
    }

    public void pressAbilityButton()
    {
        showAbilityGroup();
        this.setUpdateView(false);
    }
    
    #region initialization
    /// <summary>
    /// Always resets to the ability tab without the preview, then applies the use-button state for
    /// the type.
    /// </summary>
    public void setPanel(infoType type)
    {
        this.setUpdateView(false);
        showAbilityGroup();

        initSkinButton();

        switch (type)
        {
            case infoType.battleDeck:
                setPanelInUse();
                break;
            case infoType.hidden:
                setPanelToFind();
                break;
            case infoType.recruited:
                setPanelRecruited();
                break;
            case infoType.unlocked:
                setPanelUnlocked();
                break;
            default:
                setPanelInUse();
                break;
        }
    }

    
    [HideInInspector]
    public bool overrideBorrowFlag;

    /// <summary>
    /// CurrentHero must be assigned first, because every setter below reads it; potion records and
    /// tempXp are also reset here for the new hero.
    /// </summary>
    public void setHero(Hero hero)
    {
        this.overrideBorrowFlag = false;
        this.CurrentHero = hero;

        // The badge skill-point flag is consumed here, so its animation plays only once.
        if(hero.didReceiveSkillPointFromBadge)
        {
            hero.setSkillPointFromBadge(false);
            skillPointBadgeAnimator.SetActive(true);
            skillPointBadgeAnimator.GetComponent<UI_HeroSkillPointFromBadgePanel>().playAnimation(CurrentHero);
        }
        
        tempXp = CurrentHero.CurXP;
        usedPotionRecord.Clear();
        tempUsePotionRecord.Clear();

        currentLevel = hero.Level;

        // Matches on the absolute hero ID, so a negative ID uses the same stone as its positive
        // counterpart.
        currentHeroSoulStone = (SoulStone)Singleton<ItemPool>.Instance.items.Find(ss => (ss is SoulStone) && ((SoulStone)ss).heroID == Mathf.Abs(hero.ID));
        // Keeps a reference to the player's own entry for that stone, or null if the player has
        // none.
        soulStoneMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(i => i.id == this.currentHeroSoulStone.ItemId);

        GameObject heroModelGO = hero.GetPrefab();

        if(hero.ID == 10006)
        {
			heroModelGO = Resources.Load<GameObject>(hero.BaseData.prefab + "_map");
        }
        
        // The map's model handler shows the 3D model that Update rotates.
        SingleInstance<MapManager>.Instance.modelHandler.setHero(CurrentHero);

        this.initStatGroup();

        setUpdateView(false);

        // The name is looked up by its lower-cased letters only, falling back to the raw name when
        // the table has no entry.
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out string heroName))
        {
            this.heroName.text = heroName;
        }
        else
        {
            this.heroName.text = hero.Name;
        }
        
        this.heroLevel.text = hero.Level.ToString();
        
        this.heroID = hero.ID;
        
        // On a missing key TryGetValue leaves the description null, so the text is set to null.
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("h_" + hero.ID + "_d", out string description);
        heroDescription.text = description;

        setStars(hero.Star);
        setElement(hero.Element);
        setBattlePower();

        setballModifier(getSkillMeta(0));
        setAbility(getSkillMeta(1));
        setPassiveI(getSkillMeta(2));
        setPassiveII(getSkillMeta(3));

        this.setProgressBar();

        initBadges();

        // Borrowed heroes get the friend hint and no potion tab, so they cannot be levelled from
        // here.
        if (!CurrentHero.IsBorrowed)
        {
            this.updateHeroStoneText();

            upgradeButton.gameObject.SetActive(false);
            skillchangehintText.text = Singleton<TextDatabase>.Instance.uielementData.skillchangehint;

			tab_PotionButton.gameObject.SetActive(true);
        }
        else
        {
            upgradeButton.gameObject.SetActive(false);
            skillchangehintText.text = Singleton<TextDatabase>.Instance.uielementData.skillchangehint_friend;
            tab_PotionButton.gameObject.SetActive(false);
        }

        this.initSkinButton();
    }

    /// <summary>
    /// Refreshes the four slots only when the skill panel is open, since a change can only come
    /// from there.
    /// </summary>
    public void OnSkillChanged()
    {
        if (SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.foreground.activeSelf)
        {
            setballModifier(getSkillMeta(0));
            setAbility(getSkillMeta(1));
            setPassiveI(getSkillMeta(2));
            setPassiveII(getSkillMeta(3));
        }
    }

    /// <summary>
    /// Returns null for slots outside 0 to 3; the set*Skill methods treat null as an empty slot.
    /// </summary>
    public SkillMetaData getSkillMeta(int slot)
    {
        if (slot >= 0 && slot < 4)
        {
            return Singleton<SkillPool>.Instance.GetSkill(CurrentHero.Skills[slot].id);
        }
        return null;
    }

    public bool hasActiveSkillTalent()
    {

        return false;
    }

    public bool hasActiveBallModTalent()
    {
        return false;
    }

    public bool hasActivePassiveTalent()
    {
        return false;
    }

    public void updateHeroStoneText()
    {
        this.stoneProgressImage.sprite = this.currentHeroSoulStone.GetIconSprite();

        // Below max tier it shows owned over needed for the next tier; for example 30 owned of 50
        // gives "30/50" and a 0.6 fill.
        if (CurrentHero.Tier < CurrentHero.MaxTier)
        {
            if (soulStoneMetaData != null)
            {
                if (CurrentHero.Tier < CurrentHero.MaxTier)
                {
                    numHeroStonesText.text = string.Format("{0}/{1}", soulStoneMetaData.amount.ToString(),
                        Hero.NextTierSoulStone(CurrentHero.Tier + 1));
                    stoneProgressBar.fillAmount = (float)soulStoneMetaData.amount / Hero.NextTierSoulStone(CurrentHero.Tier + 1);
                }
            }
            else
            {
                numHeroStonesText.text = string.Format("{0}/{1}", 0,
                    Hero.NextTierSoulStone(CurrentHero.Tier + 1));

                stoneProgressBar.fillAmount = 0;
            }
        }
        else
        {
            // At max tier the count is blank and the bar full.
            numHeroStonesText.text = string.Empty;
            stoneProgressBar.fillAmount = 1;
        }
    }

    /// <summary>
    /// Hides an icon by making it fully transparent instead of deactivating it, so the layout is
    /// kept.
    /// </summary>
    private void setImageVisible(Image theImage, bool visible)
    {
        if (visible)
        {
            theImage.color = new Color(1, 1, 1, 1);
        }
        else
        {
            theImage.color = new Color(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Each of the four slot setters tints the button by element and either shows the skill or an
    /// empty placeholder.
    /// </summary>
    public void setballModifier(SkillMetaData smd)
	{
		ballModifierButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

		if (smd != null)
		{
            setImageVisible(this.ballModifierImage, true);

            this.ballModifierImage.sprite = smd.Icon;
			this.ballModifierText.text = smd.DisplayName;
			// The diamonds show the level the hero has equipped, while the description text uses
			// the skill data's own Level.
			this.setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), ballModifierLevelDiamonds);

            this.ballModifierDescription = smd.Description(smd.Level);
		}
		else
		{
            // Empty slot: a generic label from the text table, no diamonds and a hidden icon.
            this.ballModifierText.text = Singleton<TextDatabase>.Instance.uielementData.ballmodifier;
			this.setLevelNull(ballModifierLevelDiamonds);

            setImageVisible(this.ballModifierImage, false);
        }
		this.updateBallModifier();
	}

	public void updateBallModifier()
	{
	}

    public void setAbility(SkillMetaData smd)
	{
		abilityButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

		if (smd != null)
		{
            setImageVisible(this.abilityImage,true);
            this.abilityImage.sprite = smd.Icon;
			this.abilityText.text = smd.DisplayName;
			this.setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), abilityLevelDiamonds);
            
            this.abilityDescription = smd.Description(smd.Level);
        }
		else
		{
            setImageVisible(this.abilityImage,false);
            this.abilityText.text = Singleton<TextDatabase>.Instance.uielementData.skill;
			this.setLevelNull(abilityLevelDiamonds);
		}
		this.updateAbility();
	}

	public void updateAbility()
	{
	}

    public void setPassiveI(SkillMetaData smd)
	{
		passiveIButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

		if (smd != null)
		{
            setImageVisible(this.passiveIImage,true);
            this.passiveIImage.sprite = smd.Icon;
			this.passiveIText.text = smd.DisplayName;
			this.setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), passiveILevelDiamonds);
            
            this.passiveIDescription = smd.Description(smd.Level);
        }
		else
		{
            setImageVisible(this.passiveIImage,false);
            this.passiveIText.text = Singleton<TextDatabase>.Instance.uielementData.passive;
			this.setLevelNull(passiveILevelDiamonds);
        }
		this.updatePassive();
	}

    public void setPassiveII(SkillMetaData smd)
	{
		passiveIIButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

		if (smd != null)
		{
            setImageVisible(this.passiveIIImage,true);
            this.passiveIIImage.sprite = smd.Icon;
			this.passiveIIText.text = smd.DisplayName;
			this.setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), passiveIILevelDiamonds);
            
            this.passiveIIDescription = smd.Description(smd.Level);
        }
		else
		{
            setImageVisible(this.passiveIIImage,false);
            this.passiveIIText.text = Singleton<TextDatabase>.Instance.uielementData.passive;
			this.setLevelNull(passiveIILevelDiamonds);
        }
		this.updatePassive();
	}

	public void updatePassive()
	{
	}

	/// <summary>
	/// Re-enables every child of statGroup, then has each stat row show the hero's current values.
	/// </summary>
	public void initStatGroup()
	{
        foreach (Transform trans in statGroup)
        {
            trans.gameObject.SetActive(true);
		}
        foreach(UI_UpgradeStatValue statValue in this.statValues)
        {
            statValue.setInitValue(CurrentHero);
        }
	}

    /// <summary>
    /// Removes itself after one call, so the handler runs at most once for each subscription.
    /// </summary>
    void UI_PurchaseDescriptionPanel_onPanelClosed()
    {
        UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;
    }

	/// <summary>
	/// Gets to setInitValue mode or setValidUpdateValue mode.
	/// </summary>
	/// <param name="_inUpdateView">If set to <c>true</c> in setValidUpdateValue; otherwise, setInitValue.</param>
    public void setUpdateView(bool _inUpdateView)
    {
        // Preview mode shows the stat gains for the levels and tiers counted so far in this
        // session.
        this.isInUpgradeView = _inUpdateView;
        if (this.isInUpgradeView)
        {
            foreach (UI_UpgradeStatValue statValue in this.statValues)
            {
				statValue.updateValue(false, this.upgradedLevelAmount, this.evolvedTierAmount);
			}
        }
        else
        {
            // Leaving the preview resets both counters, so later gains are counted from zero.
            this.upgradedLevelAmount = 0;
            this.evolvedTierAmount = 0;
            foreach (UI_UpgradeStatValue statValue in this.statValues)
            {
                statValue.updateValue(true, this.upgradedLevelAmount, this.evolvedTierAmount);
            }
        }
    }

    /// <summary>
    /// All element icons are hidden first and at most one is shown again; an element outside the
    /// four listed leaves them all hidden and bgTabImage unchanged.
    /// </summary>
    public void setElement(ElementType eType)
	{
		elementAndStarBackground.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(eType);

		foreach (Transform trans in elementGroup)
		{
			trans.gameObject.SetActive(false);
		}

		if (eType == ElementType.Fire)
		{
			fireElement.SetActive(true);
			bgTabImage.color = new Color(0.57254905f, 0, 0);
            
        }

		if (eType == ElementType.Water)
		{
			waterElement.SetActive(true);
            bgTabImage.color = new Color(0, 0.5372549f, 0.57254905f);
        }

		if (eType == ElementType.Electricity)
		{
			electricElement.SetActive(true);
            bgTabImage.color = new Color(0.87058824f, 0.81960785f, 0);
		}

		if (eType == ElementType.Nature)
		{
			natureElement.SetActive(true);
			bgTabImage.color = new Color(0.05490196f, 0.57254905f, 0);
            Debug.Log(bgTabImage.color);
        }
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so old stars stay under starPanel until then,
	/// next to the new ones.
	/// </summary>
	public void setStars(int amount)
    {
		foreach (Transform trans in this.starPanel)
        {
            Destroy(trans.gameObject);
        }
        for (int i = 0; i < amount; i++)
        {
            GameObject starInstance = Instantiate(starPrefab, this.transform.position, this.transform.rotation);
            starInstance.transform.SetParent(this.starPanel);
            starInstance.transform.localScale = Vector3.one;
        }
    }

	public void setPanelInUse()
	{ 
        this.useButton.gameObject.SetActive(true);
		this.useButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Recruited heroes get an active, clickable use button with localized text or "USE".
    /// </summary>
    public void setPanelRecruited()
    {    
        this.useButton.gameObject.SetActive(true);
		this.useButton.interactable = true;
		if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("use", out string text))
		{
			this.useButtonText.text = text;
		}
		else
		{
            this.useButtonText.text = "USE";
        }
    }

    /// <summary>
    /// The button is hidden here, but its text is still set to "recruit" or "RECRUIT".
    /// </summary>
    public void setPanelUnlocked()
    {
        this.useButton.gameObject.SetActive(false);
		this.useButton.interactable = true;
		if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("recruit", out string text))
		{
            this.useButtonText.text = text;
		}
		else
		{
            this.useButtonText.text = "RECRUIT";
        }
    }

	public void setPanelToFind()
	{
        this.useButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the localized label, a colon and the hero's rating, for example "label:1234".
    /// </summary>
    public void setBattlePower()
    {
        battlePowerText.text = string.Format("{0}:{1}", Singleton<TextDatabase>.Instance.uielementData.battlepower, CurrentHero.Rating);
    }
    
    /// <summary>
    /// Lights the XP tab and fills the before and after columns of the next evolve.
    /// </summary>
    public void showEvolveGroup()
	{
		turnTabsOff();
		xpTab.sprite = tabOn;

        evolveGroup.gameObject.SetActive(true);
		potionGroup.gameObject.SetActive(false);
        abilityGroup.gameObject.SetActive(false);

		if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("evolve", out string text))
		{
			this.subPanelText.text = text;
		}
		else
		{
			this.subPanelText.text = "EVOLVE";
        }

		if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("use", out text))
		{
			this.useButtonText.text = text;
		}
		else
		{
			this.useButtonText.text = "USE";
        }

		if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out text))
		{
			this.upgradeButtonText.text = text;
		}
		else
		{
			this.upgradeButtonText.text = "ABILITIES";
        }
            
		// Battle power after the evolve is the current rating plus the change the hero reports for
		// one evolve.
		this.eStat_battlePower.setValues(
			Singleton<TextDatabase>.Instance.uielementData.battlepower, 
			this.CurrentHero.Rating,
			this.CurrentHero.Rating + CurrentHero.RatingChangeAfterEvolve());

		// Each evolve raises the level cap by GlobalSettings.HERO_LEVEL_PER_EVOLVE.
		this.eStat_maxLevel.setValues(
			Singleton<TextDatabase>.Instance.uielementData.evolveMaxLevel, 
			this.CurrentHero.MaxLevel,
			this.CurrentHero.MaxLevel + GlobalSettings.HERO_LEVEL_PER_EVOLVE);
        // Health, attack and magic each gain the one-tier bonus for the next tier, truncated to
        // int for display.
        this.eStat_health.setValues(
			Singleton<TextDatabase>.Instance.uielementData.highlevelhealth, 
			(int)this.CurrentHero.Attribute_HighLevelHealth.CurrentValue,
			(int)this.CurrentHero.Attribute_HighLevelHealth.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier+1));

		this.eStat_attack.setValues(
			Singleton<TextDatabase>.Instance.uielementData.highlevelattack, 
			(int)this.CurrentHero.Attribute_HighLevelAttack.CurrentValue,
			(int)this.CurrentHero.Attribute_HighLevelAttack.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier+1));

		this.eStat_magic.setValues(
			Singleton<TextDatabase>.Instance.uielementData.highlevelmagic, 
			(int)this.CurrentHero.Attribute_HighLevelMagic.CurrentValue,
			(int)this.CurrentHero.Attribute_HighLevelMagic.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier+1));
	}

	/// <summary>
	/// Shows the potion list under the XP tab, with a "level up" title.
	/// </summary>
	public void showPotionGroup()
	{
		turnTabsOff();
		xpTab.sprite = tabOn;

        evolveGroup.gameObject.SetActive(false);
		potionGroup.gameObject.SetActive(true);
        abilityGroup.gameObject.SetActive(false);

		if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("levelup",out string text))
		{
			this.subPanelText.text = text;
		}
		else
		{
			this.subPanelText.text = "LEVEL UP";
        }
        
		if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out text))
		{
			this.upgradeButtonText.text = text;
		}
		else
		{
			this.upgradeButtonText.text = "ABILITIES";
        }
	}

	/// <summary>
	/// The upgrade button reads "MAXED" for a hero at top tier and top level, otherwise "UPGRADE".
	/// </summary>
	public void showAbilityGroup()
	{
		turnTabsOff();
		abilityTab.sprite = tabOn;

		evolveGroup.gameObject.SetActive(false);
		potionGroup.gameObject.SetActive(false);
		abilityGroup.gameObject.SetActive(true);
        
        updateBallModifier();
        updateAbility();
        updatePassive();

		if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out string text))
		{
			this.subPanelText.text = text;
		}
		else
		{
			this.subPanelText.text = "ABILITIES";
        }

        
        if(isHeroMaxed())
        {
			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("maxed", out text))
			{
				this.upgradeButtonText.text = text;
			}
			else
			{
				this.upgradeButtonText.text = "MAXED";
            }
        }
        else 
        {

			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("upgrade", out text))
			{
				this.upgradeButtonText.text = text;
			}
			else
			{
				this.upgradeButtonText.text = "UPGRADE";
			}
        }
		
	}

    /// <summary>
    /// Evolving requires the level cap to be reached while a higher tier is still available.
    /// </summary>
    public bool CanHeroEvolve()
    {
        if (this.CurrentHero.Level >= this.CurrentHero.MaxLevel && CurrentHero.Tier < CurrentHero.MaxTier)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Tweens the bar from startValue to newValue; when a tween was stopped early, the next one
	/// resumes at the old timer with a longer duration.
	/// </summary>
	public IEnumerator animateProgressBar(float newValue)
	{
        float timer = 0.0f;

        // Example: a tween stopped at 0.06 of 0.125 resumes at 0.06 of 0.175, keeping its start
        // value and speed, so the bar continues from about a third of the way toward the new
        // target.
        if (prevTimerValue < totalTimerValue)
        {
            //interrupt
            timer = prevTimerValue;
            totalTimerValue += 0.05f;
        }
        else
        {
            // A fresh tween starts from whatever the bar shows now and runs 0.125 seconds at
            // normal speed.
            startValue = expDisplayValue;
            prevTimerValue = 0.125f;
            totalTimerValue = 0.125f;
            curTotalAcceleration = 0f;
        }

        while (timer < totalTimerValue)
        {
            expDisplayValue = Mathf.Lerp(startValue, newValue, timer / totalTimerValue);
            this.setProgressBar(expDisplayValue);
            // The speed factor grows by acceleration each frame, so after ten frames time runs
            // about 5 percent faster.
            timer += Time.deltaTime * (1 + curTotalAcceleration);
            curTotalAcceleration += acceleration;
            prevTimerValue = timer;
            yield return null;
        }

        // Marking the timer as complete makes the next call a fresh tween, not a resumed one.
        prevTimerValue = totalTimerValue;
        this.expDisplayValue = newValue;
        this.setProgressBar(expDisplayValue);
    }

    /// <summary>
    /// startValue holds across interrupted tweens. curTotalAcceleration grows inside the tween loop
    /// and restarts at zero for each fresh tween.
    /// </summary>
    private float startValue, curTotalAcceleration;

    /// <summary>
    /// Jumps the bar straight to the hero's XP without a tween.
    /// </summary>
    public void setProgressBar()
    {
        expDisplayValue = CurrentHero.CurXP;
        this.setProgressBar(CurrentHero.CurXP);
    }

    /// <summary>
    /// NextLevelXP(n) is read as the XP threshold of level n, so the fill is progress between the
    /// current and next thresholds.
    /// </summary>
    public void setProgressBar(float xp)
    {
        float curXP = xp;
        float levelUpXP = Hero.NextLevelXP(CurrentHero.Level + 1);
        float curLevelUpXP = Hero.NextLevelXP(CurrentHero.Level);

        if (CanHeroEvolve())
        {
            this.progressBar.fillAmount = 1.0f;
			this.progressBarText.text = string.Empty;
		}
        else{
            if (this.CurrentHero.Level < this.CurrentHero.MaxLevel)
            {
                // Example: thresholds of 1000 and 1500 with 1200 XP give a fill of 0.4 and the
                // text "300 to next Lvl".
                this.progressBar.fillAmount = (curXP-curLevelUpXP)/(levelUpXP - curLevelUpXP);
				if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("tonextlv",out string text))
				{
					text = "{0} to next Lvl";
				}
				this.progressBarText.text = string.Format(text,(int)(levelUpXP - curXP));
            }
            else
            {
                this.progressBar.fillAmount = 1.0f;
				if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("maxed", out string maxedText))
				{
					this.progressBarText.text = maxedText;
				}
				else
				{
					this.progressBarText.text = "MAXED";
				}
            }

        }
    }

    /// <summary>
    /// Both inner branches show the evolve view and refresh its cost; at max tier the evolve and
    /// potion groups are hidden.
    /// </summary>
    public void initEvolveGroup()
    {
        if(CurrentHero.Tier < CurrentHero.MaxTier)
        {
            if (this.initializedEvolveGroup)
            {
                showEvolveGroup();
                setEvolveCost();
            }
            else
            {
                initializedEvolveGroup = true;
                showEvolveGroup();
                setEvolveCost();
            }
        }
        else
        {
            evolveGroup.gameObject.SetActive(false);
            potionGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the potion list from scratch, with one button for each XpPotion in the item pool.
    /// </summary>
    public void initPotionGroup()
    {
        foreach (Transform child in this.potionGroup)
        {
            Destroy(child.gameObject);
        }
        // Buttons come from the item pool, not from the player's inventory, so potions the player
        // lacks still get a button.
        foreach (Item item in Singleton<ItemPool>.Instance.items)
        {
            if (item is XpPotion)
            {
                GameObject potionInstance = Instantiate(this.potionPrefab, Vector3.zero, Quaternion.identity);
                potionInstance.transform.SetParent(potionGroup);
                potionInstance.transform.localScale = Vector3.one;
                potionInstance.GetComponent<UI_PotionButton>().setPotion((XpPotion)item);
            }
        }
        initializedPotionGroup = true;
        this.showPotionGroup();
    }

    /// <summary>
    /// Colours each cost white when affordable and in the too-poor colour otherwise, and enables
    /// the evolve button only when both costs are met.
    /// </summary>
    public void setEvolveCost()
    {
        int neededCoins = Hero.NextTierCoins(CurrentHero.Tier + 1);
        int neededStones = Hero.NextTierSoulStone(CurrentHero.Tier + 1);

        if (neededCoins <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
        {
            coinText.color = Color.white;
        }
        else
        {
            coinText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }

        if (neededStones <= SoulStoneAmount)
        {
            stoneText.color = Color.white;
        }
        else
        {
            stoneText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }

        if (neededCoins <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] && neededStones <= SoulStoneAmount)
        {
            setEvolvable();
        }
        else
        {
            setUnEvolvable();
        }

        coinText.text = neededCoins.ToString();
        // The placeholders are swapped, so owned comes first: 12 owned of 20 needed reads "12/20".
        stoneText.text = string.Format("{1}/{0}", neededStones.ToString(), SoulStoneAmount); ;

        if (this.stoneImage != null)
        {
            stoneImage.sprite = currentHeroSoulStone.GetIconSprite();
        }
    }

    /// <summary>
    /// Owned stone count, zero when either lookup in setHero found nothing.
    /// </summary>
    private int SoulStoneAmount
    {
        get
        {
            if (currentHeroSoulStone != null && soulStoneMetaData != null)
            {
                return soulStoneMetaData.amount;
            }
            return 0;
        }
    }

	/// <summary>
	/// Unlike hidePanel, it does not upload pending potion use or reset the session counters.
	/// </summary>
	public void closePanel()
	{
		gameObject.SetActive(false);
		SingleInstance<MapManager>.Instance.modelHandler.deactivate();
	}

	/// <summary>
	/// Applies one potion at once and records it for the batched upload; returns false when the
	/// potion is not in the inventory, the hero is at the level cap or none are left.
	/// </summary>
	public bool OnXPButtonPressed(UI_PotionButton pButton, XpPotion potion)
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        int searchIndex = player.items.FindIndex(item => item.id.Equals(potion.ItemId));

        if (searchIndex >= 0 && CurrentHero.Level < CurrentHero.MaxLevel &&
            player.items[searchIndex].amount > 0)
        {
            // The count is reduced locally; the server is told later through UploadXpPotionData.
            player.items[searchIndex].amount -= 1;

            potion.Use(CurrentHero);

            // Stopping the old tween leaves prevTimerValue below totalTimerValue, so the new tween
            // resumes instead of restarting.
            if(xpProgressBarCoroutine != null)
            {
                this.StopCoroutine(xpProgressBarCoroutine);
            }

            this.xpProgressBarCoroutine = this.StartCoroutine(this.animateProgressBar(CurrentHero.CurXP));

            // Uses of the same potion are merged into one record with a running amount.
            int recordSearchIndex = usedPotionRecord.FindIndex(imd => imd.id.Equals(potion.ItemId));

            if (recordSearchIndex > -1)
            {
                usedPotionRecord[recordSearchIndex].amount++;
            }
            else
            {
                usedPotionRecord.Add(new ItemMetaData(potion.ItemId, string.Empty, 1));
            }

            // Example: level 5 with currentLevel 5 rising to 7 adds 2 to upgradedLevelAmount;
            // LevelupHero runs up to its first yield at once and sets currentLevel to 7 before the
            // next press.
            if (currentLevel != CurrentHero.Level)
            {
                this.upgradedLevelAmount += CurrentHero.Level - currentLevel;
                this.levelupTimes += 1;
                this.StartCoroutine(LevelupHero());
            }

            Singleton<QuestPool>.Instance.advanceResearchQuests(1, researchQuest.researchType.xppotion);

            pButton.updateAmount();

            // Reaching the cap switches to the evolve view and refreshes the ark panel's notice
            // dots.
            if(CanHeroEvolve())
            {
                SingleInstance<MapCanvas>.Instance.UIArkPanel.recountHeroDots();
                this.initEvolveGroup();
            }

			return true;
		}
        else
        {
			return false;
        }
    }

	/// <summary>
	/// Checks gold and stones, starts the evolve animation, then flushes pending potion use before
	/// asking the server to evolve.
	/// </summary>
	public void OnEvolveButtonPressed ()
	{
        int neededCoins = Hero.NextTierCoins(CurrentHero.Tier + 1);
        int neededStones = Hero.NextTierSoulStone(CurrentHero.Tier + 1);

        // Stones are read here from the player's inventory by item id, not from the cached
        // SoulStoneAmount.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] < neededCoins || 
			Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(this.currentHeroSoulStone.ItemId) < neededStones)
		{
			Debug.LogError("You don't have enougch gold or stone to evolve");
			return;
        }

        inLvluporEvolve = true;

        //Evolve the hero
        evolvedTierAmount += 1;

		SingleInstance<MapManager>.Instance.modelHandler.StartCoroutine(SingleInstance<MapManager>.Instance.modelHandler.PlayHeroEvolve());

        // The hero's XP must reach the server before the evolve, so the evolve request waits for
        // the potion upload's callback.
        if (this.usedPotionRecord.Count > 0)
        {
            this.UploadXpPotionData(PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve);
        }
        else
        {
            PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve(true);
        }
    }

    /// <summary>
    /// On success it sends the evolve purchase with the spent stones and gold; on failure it
    /// rebuilds the display from the hero's current level and raises OnHeroLevelReset.
    /// </summary>
    private void PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve(bool success)
    {
        if (success)
        {
            int neededCoins = Hero.NextTierCoins(CurrentHero.Tier + 1);
            int neededStones = Hero.NextTierSoulStone(CurrentHero.Tier + 1);
            ItemMetaData heroSoulStoneMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemMetaDataByItemId(this.currentHeroSoulStone.ItemId);

            // The spent stones carry the inventory entry's instanceId and the needed count.
            ItemMetaData spentStones = new ItemMetaData(heroSoulStoneMetaData.id, heroSoulStoneMetaData.instanceId, neededStones);

            Singleton<PlayFabManager>.Instance.HeroEvolve(CurrentHero, spentStones, neededCoins, this.OnEvolutionPurchaseCallback);
        }
        else
        {
			// After a failed upload the stat preview and level display are rebuilt from the hero's
			// actual level.
			inLvluporEvolve = false;

			currentLevel = CurrentHero.Level;
			this.initStatGroup();
			setUpdateView(false);

            heroLevel.text = currentLevel.ToString();

            this.setBattlePower();
            this.setProgressBar();
            this.setEvolvable();

            if (OnHeroLevelReset != null)
            {
				OnHeroLevelReset(CurrentHero.ID, currentLevel);
            }
        }
    }

	/// <summary>
	/// Only a successful purchase runs EvolveHero; otherwise an error log is shown and the evolve
	/// button is offered again.
	/// </summary>
	public void OnEvolutionPurchaseCallback(bool successful)
	{
		if (successful)
		{
			StartCoroutine(EvolveHero());
		}
		else
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_evolve_internet, false, false, false, false, null, "confirm", null);
			this.setEvolvable();
			inLvluporEvolve = false;
		}
	}

	public void OnHeroStoneHelpButtonPressed()
	{
        SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(currentHeroSoulStone);
	}

	public void OnBadgeHelpButtonPressed()
	{
        SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.Init(this.CurrentHero);
    }

	//Panel
	public void showPanel()
	{
		base.showPanel();
		SingleInstance<MapManager>.Instance.modelHandler.activate();
    }

	/// <summary>
	/// Uploads any pending potion use with no callback and clears the per-session state before the
	/// panel hides.
	/// </summary>
	public void hidePanel()
	{
        UploadXpPotionData(null);
		levelupTimes = 0;
		isMine = true;
		SingleInstance<MapManager>.Instance.modelHandler.deactivate();
		borrowButton.gameObject.SetActive(false);

		base.hidePanel();
		if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
		{
			SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.setHeroRating();
		}
		UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;
	}

	#endregion

	/// <summary>
	/// Runs once per potion that changes the level; its part up to the first yield runs immediately
	/// inside StartCoroutine.
	/// </summary>
	private IEnumerator LevelupHero()
	{
        this.inLvluporEvolve = true;

		this.heroLevel.text = CurrentHero.Level.ToString();

		currentLevel = CurrentHero.Level;

		// Switches to the stat preview so the gains counted in upgradedLevelAmount are visible.
		this.setUpdateView(true);

        this.progressGroup.GetComponent<UISpritePop>().Pop();

		// Dragging is blocked while the level-up animation plays, and allowed again when it ends.
		canDrag = false;

        // The first level-up since the panel was last hidden passes true, so the animation can
        // differ from later ones.
        yield return SingleInstance<MapManager>.Instance.modelHandler.StartCoroutine(SingleInstance<MapManager>.Instance.modelHandler.PlayHeroLevelUp(levelupTimes==1, upgradedLevelAmount));

        canDrag = true;

		// Battle power is refreshed, and a maxed hero is moved off the preview, only when a
		// listener is attached.
		if (OnHeroLeveledUp != null)
		{
			OnHeroLeveledUp(CurrentHero.ID, CurrentHero.Level);
            this.setBattlePower();
            if(this.isHeroMaxed())
            {
                this.pressUpgradeButton();
            }


		}

		// Analytics are sent for every tenth level.
		if (CurrentHero.Level % 10 == 0)
		{
			AnalyticsManager.milestoneEventHeroLevel(CurrentHero.ID, CurrentHero.Level);
		}

        this.inLvluporEvolve = false;
    }

    /// <summary>
    /// Runs after the server confirms an evolve: rebuilds the potion list, bar and evolve button,
    /// then raises OnHeroEvolved and updates stone counts.
    /// </summary>
    public IEnumerator EvolveHero()
	{
        // Rebuilding the potion list also switches the view to the potion tab.
        initPotionGroup();
        setProgressBar();
        setEvolvable();
        canDrag = false;
        yield return null;
        canDrag = true;
        if (UI_HeroInformationPanel.OnHeroEvolved != null)
        {
            UI_HeroInformationPanel.OnHeroEvolved(this.CurrentHero.ID, this.CurrentHero.Level);
            this.setBattlePower();
        }
		AnalyticsManager.milestoneEventHeroEvolve(CurrentHero.ID, CurrentHero.Tier);
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountHeroDots();
		updateHeroStoneText();

		// The preview is shown again only if another tier is still available.
		if (CurrentHero.Tier < CurrentHero.MaxTier)
		{
			this.setUpdateView(true);
		}

        this.inLvluporEvolve = false;
    }

	/// <summary>
	/// Two separate buttons are toggled, so an unaffordable evolve shows a button that cannot be
	/// clicked.
	/// </summary>
	public void setEvolvable()
	{
		evolveButton.gameObject.SetActive(true);
        evolveButtonUninteractable.gameObject.SetActive(false);
	}

	public void setUnEvolvable()
	{
        evolveButton.gameObject.SetActive(false);
        evolveButtonUninteractable.gameObject.SetActive(true);
	}

    /// <summary>
    /// Badge progress is shown only after solo mode is unlocked, but the counts are updated either
    /// way.
    /// </summary>
    public void initBadges()
    {
        badgeProgressImage.sprite = CurrentHero.SoloBadgeIcon;
        if (Singleton<GlobalGameController>.Instance.soloModeIsUnlocked)
        {
            badgeGroup.gameObject.SetActive(true);
        }
        else
        {
            badgeGroup.gameObject.SetActive(false);
        }
        this.updateBadges();
    }

    /// <summary>
    /// Counts the badge-eligible levels on the current map: normal-mode levels that support elite
    /// difficulty and have an id below GlobalSettings.MAXLEVELIDFORBADGE.
    /// </summary>
    int maxPossibleBadges()
    {
        int jokeNumber = 0;

        for (int i = 0; i < SingleInstance<MapManager>.Instance.currentMap.levelPoints.Length; i++)
        {
            LevelPoint levelPoint = SingleInstance<MapManager>.Instance.currentMap.levelPoints[i];

            // Survival levels never count toward badges.
            if(levelPoint.DynamicLevelData.levelMode == LevelMode.survival)
            {
                continue;
            }

            if (levelPoint.DynamicLevelData.levelMode == LevelMode.normal)
            {
                if (levelPoint.DynamicLevelData.supportEliteDifficulty && levelPoint.id < GlobalSettings.MAXLEVELIDFORBADGE)
                {
                    jokeNumber++;
                }
            }
            else if (levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
            {
            }
        }
        return jokeNumber;
    }

    /// <summary>
    /// Example: 6 finished solo levels of 24 possible give a 0.25 fill and the text "6/24".
    /// </summary>
    public void updateBadges()
    {
        float finishedLevels = CurrentHero.FinishedSoloLevelAmount;
        float maxLevelNumber = maxPossibleBadges();

        this.badgeProgressBar.fillAmount = (finishedLevels)/(maxLevelNumber);
        this.numBadgesText.text = string.Format("{0:F0}/{1:F0}", finishedLevels, maxLevelNumber);
    }

    /// <summary>
    /// Updates the costume notice dot, and hides the skin button for borrowed heroes.
    /// </summary>
    public void initSkinButton()
    {
        skinNoticeDot.setDot(true, CurrentHero.CostumeNoticeDots);
        
        if (CurrentHero.IsBorrowed)
        {
            this.skinButton.gameObject.SetActive(false);
        }
        else
        {
            this.skinButton.gameObject.SetActive(true);
        }
    }

    public void onPressSkinButton()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.SkinPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.SkinPanel.init(CurrentHero);
    }

    /// <summary>
    /// Every child of tabGroup must carry an Image, since each one is reset to the off sprite.
    /// </summary>
    public void turnTabsOff()
	{
		foreach(Transform child in this.tabGroup)
		{
			child.GetComponent<Image>().sprite = tabOff;
		}
	}

	/// <summary>
	/// Hides the diamonds of an empty slot; setLevel turns them back on.
	/// </summary>
	public void setLevelNull(Transform levelDiamondGroup)
	{
		foreach (Transform child in levelDiamondGroup)
		{
			child.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Re-enables the group and each diamond, then colours diamonds whose sibling index is below
	/// the level and greys the rest.
	/// </summary>
	public void setLevel(int level, Transform levelDiamondGroup)
	{
		levelDiamondGroup.gameObject.SetActive(true);
		foreach (Transform child in levelDiamondGroup)
		{
			child.gameObject.SetActive(true);

			// Example: level 2 with five diamonds colours indices 0 and 1 and greys indices 2 to
			// 4.
			if (child.GetSiblingIndex() < level)
			{
				child.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
			}
			else
			{
				child.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
			}
		}
	}

	public void OnTalentChanged(Talent talent)
	{
	}

	public string getSkillName()
	{
        return string.Empty;
    }

	public string getBallName()
	{
        return  string.Empty;
    }

	public string getPassiveName()
	{
        return string.Empty;
    }

	/// <summary>
	/// Shared signature for the level events: hero id and level.
	/// </summary>
	public delegate void UI_HeroLeveledUp(int heroID, int level);

	public static event UI_HeroLeveledUp OnHeroLeveledUp;
	/// <summary>
	/// Raised when the potion upload before an evolve fails and the panel falls back to the hero's
	/// current level.
	/// </summary>
	public static event UI_HeroLeveledUp OnHeroLevelReset;

	public delegate void UI_HeroEvolved(int heroID, int level);

	/// <summary>
	/// Raised from EvolveHero with the hero's level, not its tier.
	/// </summary>
	public static event UI_HeroEvolved OnHeroEvolved;

	/// <summary>
	/// One row of the evolve preview: a label, the current value and the value after evolving.
	/// </summary>
	[System.Serializable]
	public class evolutionStat
	{
		public Text name;
		public Text startValue;
		public Text endValue;

		public void setValues(string _name, string _startValue, string _endValue)
		{
			name.text = _name;
			startValue.text = _startValue;
			endValue.text = _endValue;
		}

		public void setValues(string _name, int _startValue, int _endValue)
		{
			name.text = _name;
			startValue.text = _startValue.ToString();
			endValue.text = _endValue.ToString();
		}

		/// <summary>
		/// The float overload shows one decimal place, so 12.34 becomes "12.3".
		/// </summary>
		public void setValues(string _name, float _startValue, float _endValue)
		{
			name.text = _name;
			startValue.text = string.Format("{0:F1}", _startValue);
			endValue.text = string.Format("{0:F1}", _endValue);
		}
	}
}

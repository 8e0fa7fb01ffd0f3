/*
 * Runs the map screen's UI: when MapManager reports a loaded map it shows the top, ark and
 * tutorial panels, and then shows a filtered set of side buttons once the player has progressed
 * far enough. ShowInformationPanel stores the chosen LevelPoint, and StartBattle reads it later.
 * StartBattle checks heroes and transfer state, pays the mode's ticket or vitality cost, refreshes
 * the hero sequence, statistics and backup, then enters the battle after a short delay. Static
 * events tell other components when the prepare panel opens, closes or leads into a battle. A
 * focus mask can highlight one sized area of the screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using PlayFab;
using UnityEngine;

public class MapCanvas : SingleInstance<MapCanvas>
{
	[Header("UI Panel Reference")]
	public UI_Global_PriceColorImage Global_PriceColorImage;

	protected MapCanvas() { }

	public UI_FXValueAdder FXValueAdder;

	public GatchaShop GatchaShop;

	public PlayFab_UI_ConfirmationPanel ConfirmationPanel;

	public UI_ArkPanel UIArkPanel;

	public UI_ArkPanel_BottomPanel_Arrows ArkPanel_BottomPanel_Arrows;

	public UI_ArkPanelsHandler ArkPanelsHandler;

	public UI_LaboratoryPanel LaboratoryPanel;

	public UI_HeroPanelContentFiller HeroPanelContentFiller;

	public UI_QuestPanel QuestPanel;

	public UI_SettingsPanel SettingsPanel;

	public UI_SkillInventory SkillInventory;

	public UI_TopPanelToggler TopPanelToggler;

	public UIFriendMessagesPanel UIFriendMessagesPanel;

	public UI_MapHeroSpecialCanvas MapHeroSpecialCanvas;

	public UI_TooltipController TooltipController;

	[Header("Local Reference")]
	public Canvas canvasMainArk;

	public Canvas canvasOverlay;

	public GameObject poorPopUp;

	public GameObject TopPanel;

	public GameObject ArkPanel;

	public GameObject BottomPanel;

	public GameObject tutorialPanel;

	public Image screenFocusMask;

	public GameObject goToSurvivalButton;

	public GameObject goToWeeklyButton;

	public GameObject goToLatestButton;

	public GameObject rankingButton;

	public GameObject newsButton;

	public GameObject DailyEventsButton;

	public GameObject surveyButton;

	public GameObject bundlesButton;
	public GameObject signupButton;

	/// <summary>
	/// Built in Awake in a fixed order. Entries are null when a button is not assigned, and every
	/// loop over the array skips those.
	/// </summary>
	private GameObject[] sideButtons;

	public MapCamera mapCamera;

	public float duration = 0.6f;

	public Vector3 farViewPointPosition = new Vector3(150f, 100f, 135f);

	public Vector3 farViewPointRotation = new Vector3(90f, 0f, 0f);

	public float waitBeforeBattle = 0.5f;

	public float cameraBackDuration = 1f;

	private float halfHeight = 340f;

	/// <summary>
	/// The single waiting icon shown while hero data is still transferring. The null check in
	/// StartBattle keeps repeated presses from adding more.
	/// </summary>
	private GameObject pendingIcon;

	/// <summary>
	/// Level chosen for the prepare panel. ShowInformationPanel sets it, HideInformationPanel
	/// clears it, and StartBattle and the delayed battle entry read it.
	/// </summary>
	private LevelPoint levelPoint;

	public LevelPoint CurrentLevelPoint
	{
		get { return levelPoint; }
	}

	private bool isPreparing = false;

	private Vector2 infoPanelMoveOffset;

	private Vector2 preparePanelMoveOffset;

	/// <summary>
	/// Raised after a battle has been started from the prepare panel, on both the offline path and
	/// the paid path.
	/// </summary>
	public static event Action<LevelPoint> OnEnterBattleFromPrepareBattlePanel;

	public static event Action<LevelPoint> OnUIPrepareBattlePanelOpen;

	public static event Action<LevelPoint> OnUIPrepareBattlePanelClosed;

	void Awake()
	{
		// Hidden at start so the top panel only appears once MapManager reports a loaded map.
		if (TopPanel != null)
		{
			TopPanel.SetActive(false);
		}
		sideButtons = new GameObject[] { goToSurvivalButton, goToWeeklyButton, goToLatestButton, rankingButton, newsButton, DailyEventsButton, surveyButton, bundlesButton, signupButton };
	}

	void Start()
	{
		// Makes the map run at normal speed whatever time scale was left set before this scene.
		Time.timeScale = 1f;
		isPreparing = false;

		if (screenFocusMask != null)
		{
			ScreenFocusMask(false);
		}

	}

	void OnEnable()
	{
		// Paired with the removal in OnDisable, so a disabled or destroyed canvas is never called
		// when a map loads.
		MapManager.OnMapLoaded += ShowTopPanelAndButtons;
	}

	void OnDisable()
	{
		MapManager.OnMapLoaded -= ShowTopPanelAndButtons;
	}

	/// <summary>
	/// The map argument is not read, so the same panels are shown for any map. The side buttons
	/// follow later from the coroutine.
	/// </summary>
	public void ShowTopPanelAndButtons(Map map)
	{
		TopPanel.SetActive(true);
		ArkPanel.SetActive(true);
		tutorialPanel.SetActive(true);
		StartCoroutine(ShowSideButtonsCoroutine());
	}

	private System.Collections.IEnumerator ShowSideButtonsCoroutine()
	{
		// All side buttons start hidden, so a player below the level threshold sees none of them.
		foreach (GameObject o in sideButtons)
		{
			if (o != null)
			{
				o.SetActive(false);
			}
		}
		// Highest id among progress entries with n above zero. For example, entries 1 and 2 give
		// 2, which is below 3, so the coroutine stops and the buttons stay hidden.
		int maxLevel = 0;
		foreach (LevelPointProgressData lpsd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(x => x.n > 0))
		{
			if (lpsd.id > maxLevel)
			{
				maxLevel = lpsd.id;
			}
		}
		if (maxLevel < 3)
		{
			yield break;
		}
		// Buttons appear only after the map's interestedLevels list has emptied.
		yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.interestedLevels.Count == 0);

		foreach (GameObject o in sideButtons)
		{
			if (o != null)
			{
				// The latest, survival, weekly and bundles buttons are never shown here. Daily
				// events needs a farthestLevelPointId of at least 2, and signup shows only while
				// savedUsername is null or empty.
				if (o == goToLatestButton || o == goToSurvivalButton || o == goToWeeklyButton)
				{
					continue;
				}
				else if (o == DailyEventsButton)
				{
					if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 2)
					{
						continue;
					}
				}
				else if (o == bundlesButton)
				{
					continue;
				}
				else if (o == signupButton)
				{
					if (!string.IsNullOrEmpty(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername))
						continue;
				}

				o.SetActive(true);
			}
		}
	}

	#region panel functions

	//Fill up the panel with theLevelPoint's info and call showPanel
	public void ShowInformationPanel(LevelPoint theLevelPoint)
	{
		levelPoint = theLevelPoint;

		// The panel is initialized with the level before it is shown, so it displays that level's
		// data.
		SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.init(levelPoint);


		SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.showPanel();
	}
	public void HideInformationPanel()
	{
		// Cleared after the event is raised, so listeners of OnUIPrepareBattlePanelClosed
		// receive the level that was shown.
		if (OnUIPrepareBattlePanelClosed != null)
		{
			OnUIPrepareBattlePanelClosed(levelPoint);
		}
		levelPoint = null;
	}
	public void PrepareBattle()
	{
		isPreparing = true;
		if (OnUIPrepareBattlePanelOpen != null)
		{
			OnUIPrepareBattlePanelOpen(CurrentLevelPoint);
		}
	}

	public void StartBattle()
	{
		// Stops with an error message when the sequence has no heroes. Nothing is spent or counted
		// in that case.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count == 0)
		{
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_enterBattle_noHero);
			return;
		}

		// In offline mode the battle starts without the transfer check, costs, statistics or
		// backup.
		bool isUsingFreeTicket = Singleton<GlobalGameController>.Instance.offlineMode;

		if (isUsingFreeTicket)
		{
			// update heroes use
			foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
			{
				// Counted on the heroes in the sequence as it stands now, before it is refilled from
				// the panel below.
				h.uses++;
			}

			// Copy the hero sequence
			Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.FillFromTempSequence(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.createHeroArray(), CurrentLevelPoint.DynamicLevelData.useHeroMode);
			EnterBattle();
			if (OnEnterBattleFromPrepareBattlePanel != null)
			{
				OnEnterBattleFromPrepareBattlePanel(levelPoint);
			}
			return;
		}
		else
		{
			// While hero data is still transferring, the attempt is refused and the player must
			// press again. One pending icon is placed last under the entry image's parent so it
			// draws on top, and it is registered with CommunicationController.
			if (Singleton<CommunicationController>.Instance.heroDataTransferring)
			{
				if (pendingIcon == null)
				{
					GameObject pendingObj = Resources.Load<GameObject>("Prefabs/UI/UIPendingIcon");
					pendingIcon = Instantiate(pendingObj, SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.entryImage.transform.parent);
					pendingIcon.transform.SetAsLastSibling();

					Singleton<CommunicationController>.Instance.heroDataPendingIconList.Add(pendingIcon);
				}

				return;
			}

			// Normal battle attempt
			Singleton<CommunicationController>.Instance.InitPre();

			// Consume Ticket/Vitality
			if (levelPoint.DynamicLevelData.levelMode == LevelMode.survival)
			{
				// A survival level needs at least one survival ticket and spends one as ST. When
				// none is left, the ticket help panel opens and the battle does not start.
				if ((Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] <= 0) || isUsingFreeTicket)
				{
					SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.OnTicketHelpButtonClicked();
					return;
				}
				else
				{
					Singleton<CommunicationController>.Instance.SubtractVCPrebattle("ST", 1);
				}
			}
			else if (levelPoint.DynamicLevelData.levelMode == LevelMode.normal)
			{
				// Example: 4 vitality against a panel cost of 6 opens the energy panel and
				// returns. With enough vitality, the level's vitalityCost is subtracted as VT.
				if ((Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] < SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.currentVitalityCost) || isUsingFreeTicket)
				{
					SingleInstance<UI_CanvasOverlay>.Instance.EnergyPanel.showPanel();
					return;
				}
				else
				{
					Singleton<CommunicationController>.Instance.SubtractVCPrebattle("VT", levelPoint.DynamicLevelData.vitalityCost);
				}
			}
			else if (levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
			{
				// Weekly levels follow the survival rule with weekly tickets, spent as WT. Any
				// other mode costs nothing.
				if ((Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.weeklyTicket] <= 0) || isUsingFreeTicket)
				{
					SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.OnTicketHelpButtonClicked();
					return;
				}
				else
				{
					Singleton<CommunicationController>.Instance.SubtractVCPrebattle("WT", 1);
				}
			}

			// update heroes use
			foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
			{
				// Counted on the heroes in the sequence as it stands now, before it is refilled from
				// the panel below.
				h.uses++;
			}

			// Copy the hero sequence
			Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.FillFromTempSequence(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.createHeroArray(), CurrentLevelPoint.DynamicLevelData.useHeroMode);

			// Remove borrowed hero remaining count
			foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
			{
				// Each borrowed hero in the refilled sequence uses up one shared borrowed-hero
				// use, so two borrowed heroes subtract 2.
				if (hero.IsBorrowed)
					Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHeroRemainingUse--;
			}

			// The weekly attempt is counted only after the ticket has been paid.
			if (levelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
				Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyAttemptsToday++;


			// The battle power statistic keeps the highest rating seen, and the full statistic
			// list is then sent to PlayFab.
			Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.Battle_Power, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Rating(true));
			Singleton<PlayFabManager>.Instance.updateStatistics(new List<PlayFab.ClientModels.StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()));

			// Entering only starts a delayed coroutine, so the backup below runs first in this
			// frame and contains every change made above.
			EnterBattle();

			//back up the player data
			Singleton<PlayFabManager>.Instance.BackupPlayerData();
			if (OnEnterBattleFromPrepareBattlePanel != null)
			{
				OnEnterBattleFromPrepareBattlePanel(levelPoint);
				
			}
			
		}
	}

	private void EnterBattle()
	{
		TopPanel.SetActive(false);

		AnalyticsManager.levelStartEvent(SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript);
		SingleInstance<MapCanvas>.Instance.TooltipController.closeAllTooltips();
		// The level itself is entered only after waitBeforeBattle seconds, 0.5 by default.
		StartCoroutine(EnterBattleWithWait());
	}

	private System.Collections.IEnumerator EnterBattleWithWait()
	{
		yield return new WaitForSeconds(waitBeforeBattle);
		// levelPoint is read after the wait, so it must still be set when the delay ends.
		levelPoint.EnterBattle();
		yield return null; ;
	}

	#endregion

	#region Screen Focus Mask
	/// <summary>
	/// Hiding only disables the image and leaves position and size as they were. Showing enables
	/// it, moves it to position and makes it a size by size square. Returns the mask object, or
	/// null after logging an error when none is assigned.
	/// </summary>
	public GameObject ScreenFocusMask(bool show = false, Vector2 position = new Vector2(), float size = 512f)
	{
		if (screenFocusMask != null)
		{

			if (!show)
			{
				screenFocusMask.enabled = false;
			}
			else
			{
				screenFocusMask.enabled = show;
				screenFocusMask.transform.position = position;
				screenFocusMask.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
			}
			return screenFocusMask.gameObject;
		}
		else
		{
			Debug.LogError("Failed to find the screen focus mask");
			return null;
		}
	}

	/// <summary>
	/// Same as ScreenFocusMask but with separate width and height, so 512 by 256 gives an area
	/// twice as wide as it is tall.
	/// </summary>
	public GameObject ScreenFocusMaskEllipse(bool show = false, Vector2 position = new Vector2(), float horizontal = 512f, float vertical = 512f)
	{
		if (screenFocusMask != null)
		{

			if (!show)
			{
				screenFocusMask.enabled = false;
			}
			else
			{
				screenFocusMask.enabled = show;
				screenFocusMask.transform.position = position;
				screenFocusMask.GetComponent<RectTransform>().sizeDelta = new Vector2(horizontal, vertical);
			}
			return screenFocusMask.gameObject;
		}
		else
		{
			Debug.LogError("Failed to find the screen focus mask");
			return null;
		}
	}
	#endregion
}

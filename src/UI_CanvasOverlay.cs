/*
 * Main menu overlay, kept as a single instance, that holds the panel references so other code can
 * reach the panels through it. On wake it hooks every shop beneath it to the store data event
 * before asking for the stores, and it unhooks them on destroy. On enable it places the bottom
 * button bar and unlocks its buttons from the player's tutorial progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_CanvasOverlay : SingleInstance<UI_CanvasOverlay> {

    protected UI_CanvasOverlay() {

    }

    [Header("UI Panel Reference")]
	// Panel Specific

    public UI_EnergyPanel EnergyPanel;
    public UI_EventPanel EventPanel;
    public UI_HeroInformationPanel HeroInformationPanel;
    public UI_LoginRewardPanel LoginRewardPanel;
    public UI_PowerupCardPanel PowerupCardPanel;
    public UI_PowerupSelectionPanel PowerupSelectionPanel;
    public UI_PrebattlePanelScript PrebattlePanelScript;
    public UI_Prebattle_HeroInventoryFiller Prebattle_HeroInventoryFiller;
    public UI_PropCardPanel PropCardPanel;
    public UI_PurchaseDescriptionPanel PurchaseDescriptionPanel;
    public UI_QuestResetPanel QuestResetPanel;
    public UI_QuickbuyPanel QuickbuyPanel;
    public UI_RankingPanel RankingPanel;
    public UI_SettingsPopupPanel SettingsPopupPanel;
    public UI_SkillPanel SkillPanel;
    public UI_SkinPanel SkinPanel;
    public UI_StarsAndWingDisplay StarsAndWingDisplay;
    public UI_Survey Survey;
    public UI_TicketDeliveryPanel TicketDeliveryPanel;
    public UI_ZombieCardPanel ZombieCardPanel;
    public UIFriendPersonalPage UIFriendPersonalPage;
    public UI_BundlePanel BundlePanel;
    public UI_PropInfoPanel PropInfoPanel;
    public UI_SectionUnlockLogic SectionUnlockLogic;
    public UI_UnknownHeroPanel UnknownHeroPanel;
    public UI_ZombieInfoPanel ZombieInfoPanel;
    public UI_HelpWindowPanel helpWindowPanel;
    public UI_HelpBadgeWindowPanel helpBadgeWindowPanel;
    public UI_BundlePromotionPanel bundlePromotionPanel;
    public UI_BundleInfoPanel bundleInfoPanel;

    [Header("Local Reference")]
    public GameObject arkButtonsBar;
    public Button replaceButton;


    public UI_ArkPanelButton ShopButton;
    public UI_ArkPanelButton QuestButton;
    public UI_ArkPanelButton HeroButton;
    public UI_ArkPanelButton UpgradesButton;
    public UI_ArkPanelButton AccountButton;

    public GameObject iphoneXBottomMark;

    public GameObject avoidTouchMask;

    private Vector2 arkButtonsBarHome;


    private void Awake() {
        arkButtonsBarHome = arkButtonsBar.GetComponent<RectTransform>().anchoredPosition;
        if(PlayFabManager.Instance != null) {

            // Passing true includes inactive shops, so hidden shop pages still receive the data.
            PlayFabShop[] allShops = this.GetComponentsInChildren<PlayFabShop>(true);
            foreach (PlayFabShop pfs in allShops) {
                PlayFabManager.onReceivedStoreData += pfs.onStoreReceiveCurrencyItems;
            }

            // Requested only after all shops are subscribed, so no shop misses the reply.
            PlayFabManager.Instance.retrieveAllStores();

        }
    }

	protected override void OnDestroy () {
        if (PlayFabManager.Instance != null) {
			PlayFabShop[] allShops = this.GetComponentsInChildren<PlayFabShop>(true);
			foreach (PlayFabShop pfs in allShops) {
				// The event is static and outlives this overlay, so removing the handlers stops it
				// from calling shops that have been destroyed.
				PlayFabManager.onReceivedStoreData -= pfs.onStoreReceiveCurrencyItems;
			}

        }
        base.OnDestroy();
	}

	private void OnEnable() {
		// For a player whose farthest level point is below 2, the bar sits 2000 units below its
		// starting place; otherwise it is put back at its starting place.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 2f) {
            arkButtonsBar.GetComponent<RectTransform>().anchoredPosition = arkButtonsBarHome + new Vector2(0, -2000f);
        } else {
            arkButtonsBar.GetComponent<RectTransform>().anchoredPosition = arkButtonsBarHome;
        }

        PlayerSave.TutorialData tutorialData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData;

		// Each tutorial flag gates one button: shop, quest, hero, lab for the upgrades button, and
		// setting for the account button.
		if (tutorialData.unlockShop) {
			ShopButton.setButtonInteractable();
		} else {
			ShopButton.setButtonUninteractable();
		}

		if (tutorialData.unlockQuest) {
			QuestButton.setButtonInteractable();
		} else {
			QuestButton.setButtonUninteractable();
		}

		if (tutorialData.unlockHero) {
			HeroButton.setButtonInteractable();
		} else {
			HeroButton.setButtonUninteractable();
		}

		if (tutorialData.unlockLab) {
			UpgradesButton.setButtonInteractable();
		} else {
			UpgradesButton.setButtonUninteractable();
		}

		if (tutorialData.unlockSetting) {
			AccountButton.setButtonInteractable();
		} else {
			AccountButton.setButtonUninteractable();
		}

		// Only switched on here; nothing in this method hides it again.
		if (GlobalGameController.isLargePhone) {
			iphoneXBottomMark.SetActive(true);
		}

	}
}

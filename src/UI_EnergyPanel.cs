/*
 * Runs the vitality refill panel. While the panel's foreground is active, a coroutine polls every
 * half second: it shows the price-reset and vitality-refresh countdowns, chooses which refill
 * button and price text to show, and decides whether a purchase can go ahead. A refill press goes
 * through executeCloudScriptPurchase, which calls the "purchaseVitality" cloud script with the
 * current price. On success it bumps the local purchase counters and uploads the basic save data.
 * A fully watched video ad adds one VT and resets the refresh timer. hidePanel refuses to close
 * while the mentor is showing and the VT tutorial is unfinished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;

public class UI_EnergyPanel :UI_Panel {
    public Text textbox;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI inactivePriceText;
    public Text resetTextbox;
    public Image priceImage;
    public Button videoButton;
    public Button refillButton;
    public GameObject activeVideoButton;
    public GameObject deactiveVideoButton;
    public GameObject activeRefillButton;
    public GameObject deactiveRefillButton;
    public GameObject chooseVTPanelPrefab;
    /// <summary>
    /// Set only by the update coroutine, from setTextPrice's result or the price colour. It decides
    /// whether OnRefillPressed buys directly or opens the quickbuy panel.
    /// </summary>
    private bool canPurchase = false;
    /// <summary>
    /// Keeps the coroutine from requesting virtual currency again on every tick while the timer
    /// stays negative. virtualCurrencyCallback clears it.
    /// </summary>
    private bool waitingForServerCallback = false;
    /// <summary>
    /// Copy of PlayFabManager.vitalityRefreshTimer, refreshed each tick. The formatting treats it
    /// as seconds.
    /// </summary>
    private float refreshTimer;
    private uint price;

    /// <summary>
    /// Paid price is 20 plus 10 per paid purchase today, capped at 9999999; for example 3 purchases
    /// today gives 50. executeCloudScriptPurchase forces it to 0 while free purchases remain.
    /// </summary>
    private int purchasePrice;
    /// <summary>
    /// Last gem count seen. It starts at -1000 so the first tick with a normal gem count recomputes
    /// the price and the refill buttons.
    /// </summary>
    private int storedGemAmount = -1000;

    /// <summary>
    /// Both properties read the player's bank on every access, so they always reflect the current
    /// balance.
    /// </summary>
    bool IsVitalityEmpty => Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] <= 0;
    bool IsVitalityFull => Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] >= Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_VITALITY;

    /// <summary>
    /// One-shot handler: it unsubscribes itself so that a later negative timer can trigger a new
    /// currency request.
    /// </summary>
    private void virtualCurrencyCallback() {
        waitingForServerCallback = false;
        PlayFabManager.onVirtualCurrencyReceived -= virtualCurrencyCallback;
    }

    IEnumerator updateCoroutine() {
        // The loop ends at the first check after the foreground is deactivated, so hiding the
        // panel stops polling.
        while (foreground.activeSelf) {
            if (Singleton<PlayFabManager>.Instance != null && Singleton<GlobalGameController>.Instance.CurrentPlayer != null) {

                // Splits PlayFabManager.refreshTimer into hours, minutes and seconds; for example
                // 3725 gives 01:02:05.
                resetTextbox.text = string.Format("{0} {1:D2}:{2:D2}:{3:D2}", Singleton<TextDatabase>.Instance.uielementData.energyPriceReset,
                    (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600), (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) / 60), (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) % 60));

                refreshTimer = Singleton<PlayFabManager>.Instance.vitalityRefreshTimer;
                // A negative timer means a refill is due, so fresh currency is requested once and
                // the flag is held until the callback arrives.
                if (refreshTimer < 0 && !waitingForServerCallback) {
                    Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
                    waitingForServerCallback = true;
                    PlayFabManager.onVirtualCurrencyReceived += virtualCurrencyCallback;
                }

                // When vitality is full, the video and refill buttons are hidden and the greyed
                // refill button shows the price the player would pay next.
                if (IsVitalityFull) {
                    activeVideoButton.SetActive(false);
                    activeRefillButton.SetActive(false);
                    deactiveRefillButton.SetActive(true);

                    // Free purchases come first: while energyPurchasesAttempted is below
                    // MAX_FREEENERGY, the free item's price is shown instead of the gem price.
                    if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY) {
                        Singleton<PlayFabManager>.Instance.setTextPrice(inactivePriceText, priceImage, Singleton<PlayFabManager>.Instance.miscItemData.energyPanelVitalityItem_Free);
                    } else {
                        purchasePrice = 20 + Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 10;
                        if (purchasePrice > 9999999)
                            purchasePrice = 9999999;
                        inactivePriceText.text = purchasePrice.ToString();
                        inactivePriceText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GM", purchasePrice);
                    }

                    textbox.text = Singleton<TextDatabase>.Instance.uielementData.energyisfull;
                    canPurchase = false;
                }
                else if (refreshTimer > 0 || IsVitalityEmpty || Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY) {
                    textbox.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(refreshTimer / 3600), (int)((refreshTimer % 3600) / 60), (int)((refreshTimer % 3600) % 60));

                    // Price, canPurchase and the refill buttons are recomputed only when the gem
                    // count differs from the last one seen.
                    if (storedGemAmount != Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems]) {
                        storedGemAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems];

                        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY) {
                            canPurchase = Singleton<PlayFabManager>.Instance.setTextPrice(priceText, priceImage, Singleton<PlayFabManager>.Instance.miscItemData.energyPanelVitalityItem_Free);
                        } else {
                            purchasePrice = 20 + Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 10;
                            if (purchasePrice > 9999999)
                                purchasePrice = 9999999;
                            priceText.text = purchasePrice.ToString();
                            priceText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GM", purchasePrice);
                            // The colour lookup marks prices the player can't afford with
                            // tooPoorColor; any other colour allows the purchase.
                            canPurchase = priceText.color != SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
                        }

                        activeRefillButton.SetActive(true);
                        deactiveRefillButton.SetActive(false);
                    }
                }
                else {
                    // Reached when the timer is at or below zero, vitality is neither full nor
                    // empty, and no free purchases remain. The panel then shows the full text and
                    // disables the refill.
                    textbox.text = Singleton<TextDatabase>.Instance.uielementData.energyisfull;
                    canPurchase = false;

                    if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY) {
                        Singleton<PlayFabManager>.Instance.setTextPrice(inactivePriceText, priceImage, Singleton<PlayFabManager>.Instance.miscItemData.energyPanelVitalityItem_Free);
                    } else {
                        purchasePrice = 20 + Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 10;
                        if (purchasePrice > 9999999)
                            purchasePrice = 9999999;
                        inactivePriceText.text = purchasePrice.ToString();
                        inactivePriceText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GM", purchasePrice);
                    }

                    activeRefillButton.SetActive(false);
                    deactiveRefillButton.SetActive(true);
                }
            }
            // Half-second polling interval.
            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Starts the ad through UnityAdManager's coroutine; the result arrives in unityAdCallback.
    /// </summary>
    public void OnVideoPressed() {

        UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
        options.resultCallback = unityAdCallback;
        StartCoroutine(Singleton<UnityAdManager>.Instance.showSimpleAd( options));

	}

    /// <summary>
    /// Failed and Skipped only show a message. Finished grants 1 VT, zeroes the refresh timer and
    /// closes the panel.
    /// </summary>
    void unityAdCallback(UnityEngine.Advertisements.ShowResult result) {
        switch (result) {
            case UnityEngine.Advertisements.ShowResult.Failed:
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_video);
                Debug.Log("Video failed to show");
                break;

            case UnityEngine.Advertisements.ShowResult.Skipped:
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.skip_video);
                Debug.Log("Video was Skipped.");
                break;

            case UnityEngine.Advertisements.ShowResult.Finished:
                Singleton<PlayFabManager>.Instance.addCurrency("VT", 1);
                Singleton<PlayFabManager>.Instance.vitalityRefreshTimer = 0;
                hidePanel();
                Debug.Log("Video Completed. User Rewarded");
                break;
        }
    }

    /// <summary>
    /// Does nothing at full vitality. When affordable, it disables the refill button and copies the
    /// price into the inactive text so a second press can't start another request, then runs the
    /// cloud script. Otherwise it opens quickbuy for gems at purchasePrice.
    /// </summary>
    public void OnRefillPressed() {
        if (!IsVitalityFull) {
            if (canPurchase) {
                activeRefillButton.SetActive(false);
                deactiveRefillButton.SetActive(true);

                inactivePriceText.text = purchasePrice.ToString();
                inactivePriceText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice("GM", purchasePrice);
                Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
                executeCloudScriptPurchase();
            }
            else {
                SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel("GM", purchasePrice);
            }
        }
    }

    /// <summary>
    /// On success it reads "Amount" from the item's custom data and clamps it to the room left; for
    /// example Amount 5, MAX_VITALITY 10 and 8 held adds 2. If Amount doesn't parse, nothing is
    /// added. Either way the panel is hidden and the handler unsubscribes.
    /// </summary>
    public void onPurchaseCallback(bool successful) {
        if (successful) {
            Dictionary<string, string> dic = Singleton<PlayFabManager>.Instance.deserializeitemIDCustomData(Singleton<PlayFabManager>.Instance.miscItemData.energyPanelVitalityItem.ItemId);
            string val;
            dic.TryGetValue("Amount", out val);

            int result = 0;
            if (int.TryParse(val, out result)) {
                result = Mathf.Min(result, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_VITALITY - Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality]);
                Singleton<PlayFabManager>.Instance.addCurrency("VT", result);
                Singleton<PlayFabManager>.Instance.vitalityRefreshTimer = 0;
            }
        }
        else {
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        }

        hidePanel();

        PlayFabManager.onMiscPurchase -= onPurchaseCallback;
    }

    /// <summary>
    /// Runs only when the VT choice tutorial is unfinished or all tutorials are forced on. It
    /// places the choice panel under the foreground, plays the first dialog, waits for hasChooseVT,
    /// then plays the second.
    /// </summary>
    IEnumerator TutorialCoroutine() {
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT || Singleton<GlobalGameController>.Instance.testAllTutorials) {
            GameObject chooseVTPanel = Instantiate(chooseVTPanelPrefab);
            chooseVTPanel.transform.SetParent(foreground.transform, false);

            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d61a");
            yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d61b", false, true);
        }

    }

    /// <summary>
    /// The tutorial and update coroutines start together after the base panel is shown; the update
    /// loop runs only while the foreground is active.
    /// </summary>
    public void showPanel() {
        base.showPanel();
        StartCoroutine(TutorialCoroutine());
        StartCoroutine(updateCoroutine());
    }

    /// <summary>
    /// While the mentor is showing and the VT choice isn't made, hiding is blocked, so calls from
    /// the purchase and ad callbacks also leave the panel open.
    /// </summary>
    public void hidePanel() {
        if (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT) {
            return;
        }

        base.hidePanel();
    }

    /// <summary>
    /// Free purchases are sent with price 0, so the cloud script gets the amount to charge from
    /// purchasePrice.
    /// </summary>
    public void executeCloudScriptPurchase() {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY) {
            purchasePrice = 0;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "purchaseVitality",
            FunctionParameter = new { price = purchasePrice },
            GeneratePlayStreamEvent = true
        };


        Singleton<PlayFabManager>.Instance.displayLoadingPanel();
        PlayFabClientAPI.ExecuteCloudScript(request,
    (PlayFab.ClientModels.ExecuteCloudScriptResult result) => {
        // The same free-purchase comparison chooses which counter to bump, so one success moves
        // either the lifetime free count or today's paid count, which raises the next paid price
        // by 10.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_FREEENERGY)
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted++;
        else
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday++;

        Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();

        // The updated counters are serialized and uploaded under "basic" so they persist with the
        // player's title data.
        var basic = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData);
        Dictionary<string, string> userData = new Dictionary<string, string>() {
            {"basic", basic }
        };
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(userData);

        hidePanel();
    },
    (PlayFabError error) => {
        // On failure the currency is re-read and the refill button is re-enabled only if a
        // purchase is still allowed.
        Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        Debug.LogError(error.ErrorMessage);

        if (!IsVitalityFull && canPurchase) {
            activeRefillButton.SetActive(true);
            deactiveRefillButton.SetActive(false);
        }
    }
    );
    }

}

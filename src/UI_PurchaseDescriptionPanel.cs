/*
 * Shows one shop item in a purchase dialog and sends the buy click down the matching payment path.
 * A caller fills the panel with setItem for catalog items or with setNonCatalogItem for gacha
 * pulls and other non-catalog costs, then calls showPanel. Both setters store the price, currency
 * and ID fields that updatePriceColor, checkLimited and the click handlers read later. A click
 * goes to a PlayFab purchase, the real-money purchaser, the gacha shop or a direct currency
 * subtraction. The matching callback hides the panel and refreshes the button state; those
 * callbacks are subscribed in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab.ClientModels;
using PlayFab;
using UnityEngine.Purchasing;
using System;

public class UI_PurchaseDescriptionPanel : UI_Panel {

	//alternative images & materials, attach with buttonPurchase
	//a.k.a. what does it look like when it's not possible to purchase

	public delegate void OnPanelClosed();
	/// <summary>
	/// Raised at the end of every hidePanel call, including the calls made by the purchase
	/// callbacks.
	/// </summary>
	public static event OnPanelClosed onPanelClosed;

	[Header("Item")]
	public Image itemImage;
	public TextMeshProUGUI itemName;
	public TextMeshProUGUI itemAmount;
	public Text itemDescription;

	[Header("Costs")]
	public Image itemCostImage;
	/// <summary>
	/// Cost icon and price for the ten-pull button, which is used only while purchase10Panel is
	/// shown for the "precious" gacha.
	/// </summary>
	public Image item10CostImage;
	public TextMeshProUGUI itemPrice;
	public TextMeshProUGUI item10Price;

	public Button purchaseButton;
	public Button purchase10Button;
	public TextMeshProUGUI purchaseButtonText;
	public TextMeshProUGUI purchase10ButtonText;
	public GameObject purchase10Panel;

	public Sprite buttonImage_canPress;
	public Sprite buttonImage_cannotPress;
	public Material buttonMaterial_canPress;
	public Material buttonMaterial_cannotPress;

	[Header("Other")]
	public bool isSoldOut, isLimited;
	private bool isGachaItem;
	public string gachaPurchaseMethod;
	/// <summary>
	/// When true, a click buys through the PlayFab catalog or real-money store. setItem and
	/// hidePanel set it back to true, and setNonCatalogItem clears it.
	/// </summary>
	private bool isCatalogItem = true;
	private bool gachaUseCurrency = true;
	private string gachaCode = string.Empty;
	private string itemID;
	private string vCurrency;		//GM or RM
	private string catalog;
	private string storeId;
	/// <summary>
	/// Price in the item's currency. For "RM" items without store metadata, setItem shows it as
	/// cents, so 499 appears as "$4.99". A price of zero makes setCanPurchase label the button as
	/// free.
	/// </summary>
	private int expPrice;
	/// <summary>
	/// Unit price from setNonCatalogItem, used only to compute the ten-pull cost as originalPrice *
	/// 10.
	/// </summary>
	private int originalPrice;

	/// <summary>
	/// Handlers are attached only while the object is enabled, and OnDisable removes the same five,
	/// so a disabled panel ignores purchase and currency events.
	/// </summary>
	private void OnEnable() {
		PlayFabManager.onPurchaseItem += PlayFabManager_onPurchaseItem;
		PlayFabManager.onAddLocalCurrencyCallback += updatePriceColor;
		PlayFabManager.onSubtractLocalCurrencyCallback += updatePriceColor;
		Purchaser.onPurchaserCallback += onReceivedPurchaserCallback;
		Purchaser.onPurchaserFailCallback += Purchaser_onPurchaserFailCallback;
	}

	private void OnDisable() {
		// The flags are cleared on disable, so each showing must set them again through
		// setSpecialFlags before setItem, because setItem's checkLimited reads isLimited.
		setSpecialFlags(false, false);

		PlayFabManager.onPurchaseItem -= PlayFabManager_onPurchaseItem;
		PlayFabManager.onAddLocalCurrencyCallback -= updatePriceColor;
		PlayFabManager.onSubtractLocalCurrencyCallback -= updatePriceColor;
		Purchaser.onPurchaserCallback -= onReceivedPurchaserCallback;
		Purchaser.onPurchaserFailCallback -= Purchaser_onPurchaserFailCallback;
	}


	private void onReceivedPurchaserFailCallback(Product product, PurchaseFailureReason failureReason) {
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
	}

	public void setSpecialFlags(bool sold, bool limited) {
		isSoldOut = sold;
		isLimited = limited;
	}

	/// <summary>
	/// Prepares a PlayFab catalog item. It stores the IDs and price that onClickPurchase later
	/// sends, and fills in the image and text. The amount shows "x1" when iitemAmount is 0 or less,
	/// and it is blank for pure currency. For "RM", the price label is the store's localized string
	/// when the store controller knows the product; otherwise it is expPrice in cents shown as
	/// dollars.
	/// </summary>
	public void setItem(string itemId, string virtualCurrency, int expectedPrice, string catalogVersion, string storeID, Sprite iitemImage, string iitemName, string iitemDescription, int iitemAmount, Sprite iitemPriceImage, int iitemPrice, bool isPureCurrency) {
		isGachaItem = false;
		isCatalogItem = true;
		itemID = itemId;
		vCurrency = virtualCurrency;
		catalog = catalogVersion;
		storeId = storeID;
		expPrice = expectedPrice;

		itemImage.sprite = iitemImage;
		itemImage.rectTransform.sizeDelta = new Vector2(256, 256);
		itemName.text = iitemName;
		itemDescription.text = iitemDescription;
		purchase10Panel.SetActive(false);

		if (isPureCurrency) {
			itemAmount.text = string.Empty;
		} else {
			if (iitemAmount > 0) itemAmount.text = string.Format("x{0}", iitemAmount);
			else itemAmount.text = string.Format("x{0}", 1);
		}

		if (vCurrency == "RM") {
			Product iapItem = null;
			if (Purchaser.storeController != null) {
				iapItem = Purchaser.storeController.products.WithID(itemId);
			}
			if (iapItem != null) {
				itemPrice.text = iapItem.metadata.localizedPriceString;
			} else {
				itemPrice.text = string.Format("${0}", (expPrice / 100f).ToString());
			}
			// Real-money prices carry their own currency symbol, so the cost icon is made
			// transparent instead of being deactivated.
			itemCostImage.color = new Color(0f, 0f, 0f, 0f); //invisible
		} else {
			itemPrice.text = iitemPrice.ToString();
			itemCostImage.color = new Color(1f, 1f, 1f, 1f); //visible
			itemCostImage.sprite = iitemPriceImage;
		}

		// updatePriceColor runs first because it calls setCanPurchase, which would otherwise
		// overwrite the sold-out state that checkLimited sets.
		updatePriceColor();
		checkLimited();

		// While the purchaser needs reinitializing, the button stays disabled. If init fails the
		// panel closes; if it succeeds the same price and limit checks run again.
		if (vCurrency == "RM" && Singleton<Purchaser>.Instance.NeedReinitialize) {
			setCannotPurchase();
			Singleton<Purchaser>.Instance.InitPurchaser((bool success) => {
				if (!success) { hidePanel(); }
				else {
					updatePriceColor();
					checkLimited();
				}
			});
		}
	}


	/// <summary>
	/// Prepares an item that is not bought from the PlayFab catalog, such as a gacha pull. itemID,
	/// catalog and storeId are not touched here and keep their previous values. "RM" prices are
	/// iitemPrice in cents with two decimals, so 199 gives "$1.99". For other currencies the
	/// ten-pull label uses oPrice, not iitemPrice: an oPrice of 30 shows "300".
	/// </summary>
	public void setNonCatalogItem(string virtualCurrency, int expectedPrice, Sprite iitemImage, string iitemName, string iitemDescription, int iitemAmount, Sprite iitemPriceImage, int iitemPrice, int oPrice, bool gachaItem = false, bool useGachaCurrency = true, string gachaT = "") {
		isCatalogItem = false;
		isGachaItem = gachaItem;
		gachaUseCurrency = useGachaCurrency;
		gachaCode = gachaT;
		vCurrency = virtualCurrency;
		expPrice = expectedPrice;

		itemImage.sprite = iitemImage;
		itemImage.rectTransform.sizeDelta = new Vector2(256, 256);
		itemName.text = iitemName;
		itemDescription.text = iitemDescription;
		itemAmount.text = string.Empty;

		// Only the gacha code "precious" shows the ten-pull option.
		if (isGachaItem && gachaT.Equals("precious")) {
			purchase10Panel.SetActive(true);
		} else {
			purchase10Panel.SetActive(false);
		}

		if (vCurrency == "RM") {
			itemPrice.text = string.Format("${0:F2}", (iitemPrice / 100f));
			itemCostImage.color = new Color(0f, 0f, 0f, 0f); //invisible
		} else {
			itemPrice.text = iitemPrice.ToString();
			itemCostImage.color = new Color(1f, 1f, 1f, 1f); //visible
			itemCostImage.sprite = iitemPriceImage;

			originalPrice = oPrice;
			item10Price.text = (oPrice * 10).ToString();
			item10CostImage.color = new Color(1f, 1f, 1f, 1f); //visible
			item10CostImage.sprite = iitemPriceImage;
		}

		updatePriceColor();
		checkLimited();
	}

	public void showPanel() {
		SingleInstance<MapCanvas>.Instance.TopPanelToggler.bringToFront();
		SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.hidePanel();
		base.showPanel();
	}

	public void hidePanel() {
		// Restores the catalog default; setItem sets it again anyway, and setNonCatalogItem clears
		// it when needed.
		isCatalogItem = true;
		SingleInstance<MapCanvas>.Instance.TopPanelToggler.returnToNormal();
		base.hidePanel();

		if (onPanelClosed != null) onPanelClosed();
	}

	/// <summary>
	/// Acts only on limited items. It clears isSoldOut first, then marks the item sold out if the
	/// save lists itemID as purchased. Non-limited items keep whatever isSoldOut value
	/// setSpecialFlags gave them, and nothing here disables their button.
	/// </summary>
	public void checkLimited() {
		if (isLimited) {
			isSoldOut = false; //if it's a limit item, then first time can purchase, don't automatically set soldout
			if (GlobalGameController.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Contains(itemID)) {
				setSoldOut();
			}
		}
	}

	public void setCanPurchase() {
		purchaseButton.interactable = true;
		purchaseButton.image.sprite = buttonImage_canPress;
		purchaseButtonText.fontMaterial = buttonMaterial_canPress;
		purchaseButtonText.color = Color.white;
		purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;

		// A zero price hides the cost icon's parent and relabels the button as free. Any other
		// price shows the parent again, undoing an earlier free item.
		if (expPrice == 0) {
			itemCostImage.transform.parent.gameObject.SetActive(false);
			purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.free;
		} else {
			itemCostImage.transform.parent.gameObject.SetActive(true);
		}	
	}

	public void setCannotPurchase() {
		purchaseButton.interactable = false;     
		purchaseButton.image.sprite = buttonImage_cannotPress;
		purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
		purchaseButtonText.color = new Color(220f, 220f, 220f, 1f);
		purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
	}

	public void setCanPurchase10() {
		purchase10Button.interactable = true;
		purchase10Button.image.sprite = buttonImage_canPress;
		purchase10ButtonText.fontMaterial = buttonMaterial_canPress;
		purchase10ButtonText.color = Color.white;
		purchase10ButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase + " 10";
		item10CostImage.transform.parent.gameObject.SetActive(true);
	}

	public void setCannotPurchase10() {
		purchase10Button.interactable = false;     
		purchase10Button.image.sprite = buttonImage_cannotPress;
		purchase10ButtonText.fontMaterial = buttonMaterial_cannotPress;
		purchase10ButtonText.color = new Color(220f, 220f, 220f, 1f);
		purchase10ButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase + " 10";
	}

	/// <summary>
	/// Disables the button under the sold-out label. A later setCanPurchase call from
	/// updatePriceColor enables it again, so checkLimited must run after updatePriceColor.
	/// </summary>
	public void setSoldOut() {
		isSoldOut = true;
		purchaseButton.interactable = false;
		purchaseButton.image.sprite = buttonImage_cannotPress;
		purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
		purchaseButtonText.color = new Color(220f, 220f, 220f, 1f);
		purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.soldout;
	}

	/// <summary>
	/// Handles every successful PlayFab purchase while the panel is enabled, not only purchases of
	/// this item. For a limited item, it checks whether the returned items contain itemID. If so,
	/// the ID is recorded in the save and checkLimited marks the panel sold out. The panel then
	/// closes and the reward panel opens.
	/// </summary>
	private void PlayFabManager_onPurchaseItem(PlayFabManager.PurchaseItemResult result) {
		if (!result.success) return;

		if (isLimited) {
			for (int i = 0; i < result.itemList.Count; i++) {
				if (result.itemList[i].ItemId == itemID) {
					GlobalGameController.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Add(itemID);      
					checkLimited();
					break;
				}
			}
		}

		hidePanel();
		updatePriceColor();

		if (SingleInstance<UI_RewardPanel>.Instance != null) {
			SingleInstance<UI_RewardPanel>.Instance.showPanel();
		}
	}

	private void PlayFabManager_onSubtractCurrencyCallback(string code, int amount, bool successful) {
		// Unsubscribes before checking the result, so the one-shot subscription made in
		// onClickPurchase is removed even when the subtraction fails.
		PlayFabManager.onSubtractCurrencyCallback -= PlayFabManager_onSubtractCurrencyCallback;

		if (!successful) return;
		hidePanel();
		updatePriceColor();
	}

	/// <summary>
	/// Handles a completed real-money purchase. Extra work happens only when productID is this
	/// panel's item and the catalog entry is tagged "OnlyOneVC". In that case it queues the bundled
	/// currencies as rewards, refreshes balances, confirms the pending purchase and shows the
	/// rewards after 0.5 seconds. The panel closes for any product ID.
	/// </summary>
	private void onReceivedPurchaserCallback(string productID) {
		if (productID == itemID) {
			CatalogItem ci = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);
			if (ci != null && ci.Tags.Contains("OnlyOneVC")) {
				//set rewards popup
				if (ci.Bundle != null && ci.Bundle.BundledVirtualCurrencies != null)
				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					// Each pair is a currency code and an amount; cCodeToCurrency maps the code to
					// the reward's currency.
					foreach (KeyValuePair<string, uint> pair in ci.Bundle.BundledVirtualCurrencies) {
						SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(Singleton<PlayFabManager>.Instance.cCodeToCurrency(pair.Key), (int)pair.Value), (int)pair.Value);
					}
				}

				//update virtual currency
				Singleton<PlayFabManager>.Instance.getVirtualCurrency(false);

				Singleton<Purchaser>.Instance.ConfirmPendingPurchase();
				StartCoroutine(DelayedShowRewardPanel(0.5f));
			}
		}

		hidePanel();
		updatePriceColor();
	}

	private void Purchaser_onPurchaserFailCallback(string reason) {
		// A reason containing "cancel" in any letter case shows the cancel message; any other
		// reason shows the failure message. In both cases the loading panel is hidden.
		if (reason.ContainsString("cancel", StringComparison.OrdinalIgnoreCase)) {
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(String.Format(Singleton<TextDatabase>.Instance.uielementData.info_pay_cancel, PlayFabErrorCode.GatewayTimeout));
		} else {
			Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(String.Format(Singleton<TextDatabase>.Instance.uielementData.info_pay_fail, PlayFabErrorCode.GatewayTimeout));
		}
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
	}

	/// <summary>
	/// Waits the given seconds before hiding the loading panel and opening the reward panel.
	/// </summary>
	private IEnumerator DelayedShowRewardPanel(float delay) {
		yield return new WaitForSeconds(delay);
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		if (SingleInstance<UI_RewardPanel>.Instance != null) {
			SingleInstance<UI_RewardPanel>.Instance.showPanel();
		}
	}

	/// <summary>
	/// Decides affordability by color: the color from getColorFromCodePrice is compared with
	/// tooPoorColor, and a match disables the button. onClickPurchase repeats the same color test,
	/// so the label color is the state both methods depend on. The "precious" gacha does the same
	/// check for its ten-pull button, using originalPrice * 10.
	/// </summary>
	public void updatePriceColor() {
		itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, expPrice);

		if (itemPrice.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor) {
			setCannotPurchase();
		} else {
			setCanPurchase();
		}

		if (isGachaItem && gachaCode.Equals("precious")) {
			item10Price.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, originalPrice * 10);

			if (item10Price.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor) {
				setCannotPurchase10();
			} else {
				setCanPurchase10();
			}
		}
	}

	/// <summary>
	/// Checks the five tutorial flags in order. For the first flag that is set and whose tutorial
	/// ball at the same index has type gachaCode, it clears the flag, opens the fake gacha at that
	/// index and returns true. Index 3 records "currency" rather than "tutorial". It returns false
	/// when nothing matches. The parameter hides the field of the same name.
	/// </summary>
	public bool interceptGachaForTutorial(string gachaCode) {
		if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha1 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[0].gachaType == gachaCode) {
			gachaPurchaseMethod = "tutorial";
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha1 = false;
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(0);
			return true;
		} else if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha2 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[1].gachaType == gachaCode) {
			gachaPurchaseMethod = "tutorial";
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha2 = false;
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(1);
			return true;
		} else if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha3 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[2].gachaType == gachaCode) {
			gachaPurchaseMethod = "tutorial";
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha3 = false;
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(2);
			return true;
		} else if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha4 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[3].gachaType == gachaCode) {
			gachaPurchaseMethod = "currency";
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha4 = false;
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(3);
			return true;
		} else if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha5 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[4].gachaType == gachaCode) {
			gachaPurchaseMethod = "tutorial";
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha5 = false;
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(4);
			return true;
		}
		return false;
	}

	/// <summary>
	/// An unaffordable price opens quick-buy with the currency and price instead of buying. Gacha
	/// items first try the tutorial intercept, then open in "normal" mode or "free" mode. Catalog
	/// items are bought through PlayFab for virtual currency or through the purchaser for "RM".
	/// Anything else subtracts the currency directly and waits for the callback.
	/// </summary>
	public void onClickPurchase() { 
		if (itemPrice.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor){
			SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel(vCurrency, expPrice);
			return;
		}

		if (isGachaItem) { 
			if (interceptGachaForTutorial(gachaCode)) {
				SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.hidePanel();
				return;
			}

			if (gachaUseCurrency) {
				gachaPurchaseMethod = "currency";
				SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha(gachaCode, "normal");
			} else {
				gachaPurchaseMethod = "item";
				SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha(gachaCode, "free");
			}

			AnalyticsManager.storePurchaseEvent("Gacha_" + gachaPurchaseMethod + "_" + gachaCode, vCurrency, expPrice);

		} else if (isCatalogItem) {
			if (hasEnoughCurrency(expPrice, vCurrency)) {
				if (vCurrency != "RM") {
					if (vCurrency == "GM") {
						// A "GM" catalog purchase resets the visits-without-buying counter.
						GlobalGameController.Instance.promotion_playerVisitStoreButNotBuyAmount = 0;
					}
					AnalyticsManager.storePurchaseEvent(itemID, vCurrency, expPrice);
					Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
				} else {
					CatalogItem ci = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);
					//should use Unity IAP given itemID
					Singleton<Purchaser>.Instance.promotionItem = false;
					Singleton<Purchaser>.Instance.BuyRealMoneyItem(itemID);
				}
			}
		} else {
			//we're buying this from non-playfab venue. like gatcha attempts, 
			Singleton<PlayFabManager>.Instance.subtractCurrency(vCurrency, expPrice, true);
			// The handler unsubscribes itself on its first call.
			PlayFabManager.onSubtractCurrencyCallback += PlayFabManager_onSubtractCurrencyCallback;
		}
	}

	/// <summary>
	/// Valid only for the "precious" gacha. It opens a "precious10" pull and logs analytics with
	/// the gacha code suffixed by "10".
	/// </summary>
	public void onClickPurchase10() { 
		if (item10Price.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor){
			SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel(vCurrency, expPrice);
			return;
		}

		if (isGachaItem && gachaCode.Equals("precious")) {
			gachaPurchaseMethod = "currency";
			SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha("precious10", "normal");
			AnalyticsManager.storePurchaseEvent("Gacha_" + gachaPurchaseMethod + "_" + (gachaCode+"10"), vCurrency, expPrice);
		} else {
			Debug.LogError(itemName.text + " shouldn't have purchase 10 option");
		}
	}

	/// <summary>
	/// Always returns true for "RM". Any other code is mapped to a bank entry and compared with the
	/// amount, so an equal balance passes: 100 against a balance of 100 returns true.
	/// </summary>
	public bool hasEnoughCurrency(int amount, string type) {
		if (type == "RM") return true;

		if (amount > GlobalGameController.Instance.CurrentPlayer.bank[Singleton<PlayFabManager>.Instance.cCodeToCurrency(type)]) {
			return false;
		}

		return true;
	}
}

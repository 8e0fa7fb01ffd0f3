/*
 * Sells survival tickets for gems at a price that rises with each purchase, then starts a battle.
 * The price is base + base × tickets bought so far, so a base of 20 with 2 already bought gives
 * 60. FixedUpdate keeps the label current and loads the base from the catalog's "GM" price on its
 * first run. purchaseTicket subtracts the gems and subscribes; the callback then grants one "ST",
 * updates the price and starts the battle.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

public class UI_PurchaseSurvivalTicket : MonoBehaviour {
	public Text textbox;
	public Image priceImage;
	private bool hasLoaded = false;
	private int ticketCost = 20;
	private int baseTicketCost = 20;

	void Start() {
		textbox.color = SingleInstance<UI_Global_PriceColorImage>.Instance.gemTextColor;
		priceImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.gemImage;
	}

	void FixedUpdate() {
		ticketCost = baseTicketCost + baseTicketCost * GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased;
		textbox.text = ticketCost.ToString();
		if (!hasLoaded) {
			uint temp;
			Singleton<PlayFabManager>.Instance.miscItemData.survivalTicketItem.VirtualCurrencyPrices.TryGetValue("GM", out temp);
			baseTicketCost = (int)temp;
			hasLoaded = true;
		}
	}

	public void purchaseTicket() {
		textbox.text = ticketCost.ToString();
		if (Singleton<PlayFabManager>.Instance != null) {
			if (GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gems] >= ticketCost) {
				// The count rises before the subtraction result arrives, so the callback's
				// recomputed price already counts this ticket.
				GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased++;
				Singleton<PlayFabManager>.Instance.subtractCurrency("GM", ticketCost, true);
				PlayFabManager.onSubtractCurrencyCallback += subtractVCCallback;
			} else {
				SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel("GM", ticketCost);
			}
		}
	}

	private void subtractVCCallback(string code, int amount, bool successful) {
		if (successful) {
			Singleton<PlayFabManager>.Instance.addCurrency("ST", 1);
			ticketCost = baseTicketCost + baseTicketCost * GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.survivalTicketsPurchased;
			textbox.text = ticketCost.ToString();
			SingleInstance<MapCanvas>.Instance.StartBattle();
		}

		PlayFabManager.onSubtractCurrencyCallback -= subtractVCCallback;
	}
}

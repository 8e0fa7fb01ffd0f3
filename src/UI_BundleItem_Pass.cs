/*
 * Monthly pass card in the bundle store. init fills the texts, moves one day's gems out of the
 * instant gem reward, adds a free-ad entry and then checks ownership. The purchase-state methods
 * swap the buy button for an owned button that shows the days left. Update keeps that button's
 * countdown running from the shared refresh timer.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using TMPro;
using System;

public class UI_BundleItem_Pass : UI_BundleItem {

    public Image bundleImage;
    public Text getInstantlyText;
    public Text getDailyText;  
    public Text getItemsText;
    

    public GameObject ownedButton;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI daysText;

   

    public UI_LootTemplate monthlyGemLootTemplate;

    /// <summary>
    /// Set from the store item in init and empty until then, so the ownership checks only give a
    /// real answer after init has run.
    /// </summary>
    string passID = "";

	private void Update()
	{
        if(ownedButton.activeSelf){
            // Splits the refresh timer's seconds into hours, minutes and seconds; for example,
            // 3725 seconds shows as 01:02:05.
            timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)Mathf.Floor(Singleton<PlayFabManager>.Instance.refreshTimer / 3600f), (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) / 60), (int)Mathf.Floor((Singleton<PlayFabManager>.Instance.refreshTimer % 3600) % 60));
        }
	}


    /// <summary>
    /// Greys out and disables the buy button first, then, only if the pass is owned, hides it and
    /// the crossout group and shows the owned button with its day count.
    /// </summary>
    public override void setCannotPurchase() {
        purchaseButton.interactable = false;
        UIToggleImageGreyScale[] images = purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>();
        foreach (UIToggleImageGreyScale item in images) {
            item.SetGreyScale(1f);
        }
        ownedButton.SetActive(false);

        int daysRemaining;
        if(ownsPass(passID, out daysRemaining)){
            //replace purchase button with owned button.

            crossoutGroup.SetActive(false);
            purchaseButton.gameObject.SetActive(false);
            ownedButton.SetActive(true);
            daysText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_daysRemaining, daysRemaining);
        }


    }
    public override void setCanPurchase() {

        // An owned pass never becomes buyable again, so this hands over to the owned path instead.
        if (ownsPass(passID)) {
            setCannotPurchase();
            return;
        }

        ownedButton.SetActive(false);
        purchaseButton.interactable = true;
        UIToggleImageGreyScale[] images = purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>();
        foreach (UIToggleImageGreyScale item in images) {
            item.SetGreyScale(0f);
        }
    }

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel) {
        base.init(sItem, bundlePanel);

        bundleNameText.text = Singleton<TextDatabase>.Instance.uielementData.bundle_monthlyPass;
        getInstantlyText.text = Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantly;
        getDailyText.text = Singleton<TextDatabase>.Instance.uielementData.bundle_getDailyFor30Days;



        passID = sItem.ItemId;

        Sprite bundle = Singleton<GlobalGameController>.Instance.GetIcon(bundleMainImageString());
        if (bundle != null) {
            bundleImage.sprite = bundle;
            bundleImage.rectTransform.sizeDelta = new Vector2(bundle.pivot.x * 2f, bundle.pivot.y * 2f);
        }


        int originalGems = 0;

        // Each gem reward shown in the panel has one day's gems taken off, because those gems are
        // shown separately as the daily reward.
        foreach (Transform item in bundleItemPanel) {
            UI_LootTemplate loot = item.GetComponent<UI_LootTemplate>();
            if(loot != null){
                if(loot.MyReward.myRewardType == ItemType.gems){
                    loot.setItemAmount(loot.MyReward.amount - Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM,false);
                    originalGems = loot.MyReward.amount;
                }
            }
        }

        saleTag.gameObject.SetActive(true);
        // The full value is the gems read above plus 29 more daily grants; with 300 read and
        // MONTHLYGEM at 100, the tag gets 3200, and the line below gets 200 now and 100 daily.
        saleTagText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_dealCalculation, (originalGems + Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM * 29));
        getItemsText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantlyAndDaily, (originalGems - Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM), Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM);
        // Extra panel entry for the free ad, using an icon named by the item's freeAdIcon value
        // and an amount of zero.
        GameObject newItem = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
        newItem.transform.SetParent(bundleItemPanel);
        newItem.transform.localScale = Vector3.one;
        UI_LootTemplate adItem = newItem.GetComponent<UI_LootTemplate>();
		adItem.setIconAndTooltipOnly(Singleton<GlobalGameController>.Instance.GetIcon(getValue("freeAdIcon")), Singleton<TextDatabase>.Instance.uielementData.bundle_freeAd, 0);

        monthlyGemLootTemplate.setItem(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM));



        // Checked last so an owned pass shows its owned state as soon as the card is built.
        if(ownsPass(passID)){
            setCannotPurchase();
            return;
        }
    }

    bool ownsPass(string itemID) {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex(imd => imd.id == itemID) is var itemIndex && itemIndex >= 0) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Looks up the pass in the player's items. A pass with no expiration gets one 30 days from now
    /// on the stored entry, so later calls count down from that date.
    /// </summary>
    bool ownsPass(string itemID, out int daysRemaining) {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex(imd => imd.id == itemID) is var itemIndex && itemIndex >= 0) {

            ItemMetaData data = Singleton<GlobalGameController>.Instance.CurrentPlayer.items[itemIndex];

            if(data.expiration == null){
				data.expiration = System.DateTime.Now + new System.TimeSpan(30,0,0,0);
            }

			// Whole days from today's midnight to the expiration; an expiration 3 days and 5 hours
			// after midnight gives 3, and one in the past gives a negative number.
			daysRemaining = (data.expiration.Value - System.DateTime.Today).Days;
			return true;
        }

        daysRemaining = -1;
        return false;
    }
}

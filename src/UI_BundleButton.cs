/*
 * Fills one shop card from a catalog store item. init lists the bundle contents into
 * bundleItemPanel, fills the image slots, and hides the card when the bundle is not visible to the
 * player, is an expired offer, or is a pass under censorship. The store price arrives
 * asynchronously: init starts WaitForStoreController, which waits for the Unity IAP product whose
 * id is passID. SetPrices then writes the localized price and cross-out text and enables
 * purchasing. For passes, the card shows owned state and days left, and splits the gem reward into
 * instant and daily parts. OnPress hands the card to the info panel, which copies its texts and
 * cells.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine.Purchasing;
using System;
using TMPro;
using ZombieRollerz;

public class UI_BundleButton : UI_PurchaseableBundle
{
	public TextMeshProUGUI bundleNameText;
	public Image[] bundleImages;
	public GameObject priceObject;
	public Button purchaseButton;
	public GameObject ownedObject;
	public TextMeshProUGUI daysText;
	public TextMeshProUGUI bannerText;
	public TextMeshProUGUI bundlePriceText;
	public TextMeshProUGUI bundleDiscountText;
	public TextMeshProUGUI bundleCrossOutText;
	public Transform bundleItemPanel;
	public GameObject bundleItemPrefab;
	public GameObject loadingObject; 

	/// <summary>
	/// Full amount of a pass's gem reward, including the daily part; set only for pass items and
	/// read by the info panel to separate instant gems from daily gems.
	/// </summary>
	protected int instantAmount;

	/// <summary>
	/// Catalog item id, also used as the Unity IAP product id when waiting for and reading the
	/// store price.
	/// </summary>
	public string passID;
	/// <summary>
	/// Set true as the last step of init, after every hiding decision has been made.
	/// </summary>
	[HideInInspector] public bool initialized = false;
    protected UI_BundleShop myBundleShop;

    public int InstantAmount {
    	get {
    		return instantAmount;
    	}
    }

	/// <summary>
	/// sItem must exist in the catalog, because cItem and its Tags are used unguarded throughout.
	/// The order matters: purchasing is disabled first and re-enabled only by SetPrices once the
	/// store product is known.
	/// </summary>
	public virtual void init(StoreItem sItem, UI_BundleShop bundleShop)
	{
        myBundleShop = bundleShop;
		cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
		cibi = cItem.Bundle;
		passID = sItem.ItemId;
		setCannotPurchase();

		// Started on the global controller rather than on this card because init may deactivate
		// the card below, and Unity cannot run a coroutine on an inactive object.
		Singleton<GlobalGameController>.Instance.StartCoroutine(WaitForStoreController());

		if (cibi != null && hasTag(sItem, "ItemBundle"))
		{
			cData = PlayFabManager.deserializeString(cItem.CustomData);
			bundleNameText.text = getValue(getKey("Name"));

			// Pass bundles replace the catalog name with the localized monthly pass title.
			if(cItem.Tags.Contains("Pass"))
            {
                bundleNameText.text = Singleton<TextDatabase>.Instance.uielementData.bundle_monthlyPass;
            }
			clearPanel();
			displayItems(cibi.BundledItems);
			displayItems(cibi.BundledVirtualCurrencies);
			displayTableItems(cibi.BundledResultTables);
		}
		// Items without the ItemBundle tag still need their custom data for the visibility check
		// below.
		if (cData == null)
		{
			cData = PlayFabManager.deserializeString(cItem.CustomData);
		}
		Sprite icons;
		// Each comma-separated url fills one image slot in order, so bundleImages needs at least
		// as many entries as there are urls; extra slots are left untouched.
		string[] cImages = cItem.ItemImageUrl.Split(',');

		for (int i = 0; i < cImages.Length; i++)
		{
			icons = Singleton<GlobalGameController>.Instance.GetIcon(cImages[i]);
			bundleImages[i].gameObject.SetActive(true);
			bundleImages[i].sprite = icons;
		}

		// After hiding, the parent shop is asked to recheck whether it still has any visible
		// cards.
		if (cData == null || !bundleIsVisibleToPlayer(cData))
		{
			gameObject.SetActive(false);
            transform.parent.GetComponent<UI_BundleShop>().checkEmptyPanel();
		}

		if(cItem.Tags.Contains("Pass"))
		{
			int days;
			if(ownsPass(passID, out days))
			{
				purchaseButton.interactable = false;
				priceObject.SetActive(false);
				ownedObject.SetActive(true);
				daysText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_daysRemaining, days);
			}
			instantAmount = 0;
			// Rewrites the gem cell to show only the instant part. For example, a reward of 600
			// gems with MONTHLYGEM 100 displays 500, while instantAmount keeps 600.
			foreach (Transform tItem in bundleItemPanel)
			{
				UI_LootTemplate lootTemplate = tItem.GetComponent<UI_LootTemplate>();
				if(lootTemplate != null)
				{
					Reward r = lootTemplate.MyReward;
					if(r.myRewardType == ItemType.gems)
					{
						lootTemplate.setItemAmount(r.amount - Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM, false);
						instantAmount = r.amount;
					}
				}
			}
			// Two cells are appended after the listed contents, the free ad cell and then the
			// daily gem cell; the info panel picks its tooltips by this position.
			var gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
			gob.transform.SetParent(bundleItemPanel);
			gob.transform.localScale = Vector3.one;
			UI_LootTemplate template = gob.GetComponent<UI_LootTemplate>();
			template.setIconAndTooltipOnly(Singleton<GlobalGameController>.Instance.GetIcon(getValue("freeAdIcon")), Singleton<TextDatabase>.Instance.uielementData.bundle_freeAd);
			gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
			gob.transform.SetParent(bundleItemPanel);
			gob.transform.localScale = Vector3.one;
			template = gob.GetComponent<UI_LootTemplate>();
			template.setItem(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM));

			if(!canShowPass())
			{
				gameObject.SetActive(false);
			}
		}

		// Items tagged Expires must carry expirationMDY as three comma-separated integers in
		// month, day, year order; the expiry moment is built at hour 0 of that day.
		if(cItem.Tags.Contains("Expires"))
		{
			if (cData == null)
			{
				cData = PlayFabManager.deserializeString(cItem.CustomData);
			}
			string sExpiration;
			if (!cData.TryGetValue("expirationMDY", out sExpiration)) sExpiration = string.Empty;
			string[] dates = sExpiration.Split(',');
			int month = int.Parse(dates[0]);
			int day = int.Parse(dates[1]);
			int year = int.Parse(dates[2]);
			customDate cDate = new customDate(year, month, day, 0);
			bool expired = customDate.hasExpired(cDate);
			if(expired)
			{
				gameObject.SetActive(false);
			}

		}

		initialized = true;
	}

	/// <summary>
	/// Shows the loading state and asks the shop to reinitialize when the store needs it or lacks
	/// this product. It then polls every frame until the product exists before filling in prices.
	/// </summary>
	IEnumerator WaitForStoreController()
	{
        if (Singleton<Purchaser>.Instance.NeedReinitialize || Purchaser.storeController.products.WithID(passID) == null)
        {
            loadingObject.SetActive(true);
			bundleDiscountText.gameObject.SetActive(false);
			bundlePriceText.gameObject.SetActive(false);
			bundleCrossOutText.gameObject.SetActive(false);
            myBundleShop.reinitLoadingStore(3f);
        }
        yield return new WaitUntil(() => Purchaser.storeController != null && Purchaser.storeController.products != null &&
        		(Purchaser.storeController.products.WithID(passID) != null));
        // The card may have been destroyed while waiting, so the UI is touched only if it still
        // exists.
        if(this == null || loadingObject == null)
        {
        	yield break;
        }
        loadingObject.SetActive(false);
		bundleDiscountText.gameObject.SetActive(true);
		bundlePriceText.gameObject.SetActive(true);
		bundleCrossOutText.gameObject.SetActive(true);
        SetPrices();
    }

	/// <summary>
	/// Takes the price from the store product, not the catalog. A numeric CrossOutText is a
	/// discount percent and produces both the discount label and a struck pre-discount price; any
	/// other text is shown as given.
	/// </summary>
	void SetPrices()
    {
        Product cBase = Purchaser.storeController.products.WithID(passID);
        expPrice = decimal.ToSingle(cBase.metadata.localizedPrice);
        bundlePriceText.text = cBase.metadata.localizedPriceString;
        string ST = getValue("CrossOutText");
        if(!string.IsNullOrEmpty(ST))
        {
        	int i = 0;
        	bool success = int.TryParse(ST, out i);
			if(success)
			{
				bundleDiscountText.text = string.Format("-{0}%", i);
				char[] digits = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
				int k = cBase.metadata.localizedPriceString.IndexOfAny(digits);
				// Example: a price string of $4.99 with 50 gives 4.99 / 50 * 100 = 9.98, truncated
				// to 9, minus 0.01 = 8.99, shown as a struck $8.99. The currency prefix is
				// everything before the first digit, and it is empty when the string starts with a
				// digit. A result not above the price uses the untruncated value instead.
				float crossPrice = (int)(expPrice / (100 - i) * 100) - 0.01f;
				if (crossPrice <= expPrice) crossPrice = expPrice / (100 - i) * 100;
				bundleCrossOutText.text = string.Format("<s>{1}{0:N2}", crossPrice, cBase.metadata.localizedPriceString.Substring(0, (k <= 0? 0: k)));
			}
			else
			{
        		bundleCrossOutText.text = ST;
        	}
        }
        setCanPurchase();
    }

	public void OnPress()
	{
		// Opens the shared detail panel for this card; the panel reads this card's name, price and
		// item cells.
		SingleInstance<UI_CanvasOverlay>.Instance.bundleInfoPanel.init(cItem, this);
	}

	/// <summary>
	/// An owned pass also switches to the owned view here. Every grey-scale toggle under the button
	/// is set to 1, the greyed look.
	/// </summary>
	public override void setCannotPurchase()
	{
		// assure it can't be purchased until everything is assured ready
		purchaseButton.interactable = false;

		int days;

		if(cItem.Tags.Contains("Pass") && ownsPass(passID, out days))
		{
			priceObject.SetActive(false);
			ownedObject.SetActive(true);
		}

		foreach(UIToggleImageGreyScale tg in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
		{
						tg.SetGreyScale(1);
		}
	}

	/// <summary>
	/// An owned pass stays non-interactable even after prices arrive, so it cannot be bought twice
	/// from this card.
	/// </summary>
	public override void setCanPurchase()
	{
		purchaseButton.interactable = true;

		int days;

		if(cItem.Tags.Contains("Pass") && ownsPass(passID, out days))
		{
			purchaseButton.interactable = false;
			priceObject.SetActive(false);
			ownedObject.SetActive(true);
		}
		foreach(UIToggleImageGreyScale tg in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
		{
						tg.SetGreyScale(0);
		}
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, not at once.
	/// </summary>
	public void clearPanel()
	{
		foreach (Transform go in bundleItemPanel)
		{
			Destroy(go.gameObject);
		}
	}

	/// <summary>
	/// Counts repeated ids so each distinct item gets one cell with a count. For example, a, b, a
	/// gives names [a, b] and counts [2, 1]; i walks both lists in step.
	/// </summary>
	public void displayItems(List<string> itemList)
	{
                if(itemList == null)
                {
                        return;
                }

		// find dupes, compile into counter in second list, then pop into the display
		List<string> itemNamesWithoutDuplicates = new List<string>();
		List<int> counterForItemName = new List<int>();

		foreach (string id in itemList)
		{
			if(itemNamesWithoutDuplicates.Contains(id))
			{
				int _index = itemNamesWithoutDuplicates.FindIndex( ss => (ss == id));
				counterForItemName[_index] ++;
			}
			else
			{
				itemNamesWithoutDuplicates.Add(id);
				counterForItemName.Add(1);
			}
		}

		int i = 0;

		foreach (string id in itemNamesWithoutDuplicates)
		{
			var gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
			gob.transform.SetParent(bundleItemPanel);
			gob.transform.localScale = Vector3.one;
			// Any id containing random, in any case, shows as one mystery hero cell with amount 1,
			// whatever its count.
			if (id.ContainsString("random", StringComparison.OrdinalIgnoreCase))
			{
				Reward r = new Reward(ItemType.randomHeroCharacter_1_1, 1);
				UI_LootTemplate template = gob.GetComponent<UI_LootTemplate>();
				template.setItem(r);
				template.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.mysteryItem);
			}
			else
			{
				ZombieRollerz.Item zrItem = Singleton<PlayFabManager>.Instance.FindItemFromCatalogItem(Singleton<PlayFabManager>.Instance.getCatalogItem(id));
				UI_LootTemplate template = gob.GetComponent<UI_LootTemplate>();
				template.setItem(new ItemMetaData(zrItem.ItemId, string.Empty, counterForItemName[i]));
				template.setToolTipText(zrItem.GetDisplayName());
                // For hero items, the hero's dialog icon replaces the catalog icon when a hero
                // template is found.
                if(zrItem is HeroItem)
                {
                    int heroId = ((HeroItem)zrItem).heroID;
                    Hero hero = Singleton<HeroPool>.Instance.GetHeroTemplate(heroId);
                    if(hero != null)
                    {
                        template.setIconAndTooltipOnly(hero.DialogIcon, zrItem.GetDisplayName());
                    }
                }
			}
			i ++;
		}
	}

	/// <summary>
	/// All result tables together become a single mystery cell whose amount is the number of
	/// tables; for example, three tables show as one cell with amount 3.
	/// </summary>
	public void displayTableItems(List<string> tableList)
	{
                if (tableList == null || tableList.Count == 0)
                {
                        return;
                }
                var gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
                gob.transform.SetParent(bundleItemPanel);
                gob.transform.localScale = Vector3.one;
                Reward r = new Reward(ItemType.randomHeroCharacter_1_1, tableList.Count);
                gob.GetComponent<UI_LootTemplate>().setItem(r);
                gob.GetComponent<UI_LootTemplate>().setToolTipText(Singleton<TextDatabase>.Instance.uielementData.mysteryItem);
	}

	/// <summary>
	/// Each currency code becomes its own cell; the uint amount is cast to int for the Reward.
	/// </summary>
	public void displayItems(Dictionary<string, uint> currencyList)
	{
                if(currencyList == null)
                {
                        return;
                }

		foreach (KeyValuePair<string, uint> item in currencyList)
		{
			var gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
			gob.transform.SetParent(bundleItemPanel);
			gob.transform.localScale = Vector3.one;
			var ct = Singleton<PlayFabManager>.Instance.cCodeToCurrency(item.Key);
			Reward r = new Reward(ct, (int)item.Value);
			gob.GetComponent<UI_LootTemplate>().setItem(r);
		}
	}

	bool ownsPass(string itemID)
	{
		int assetIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex
		(
			imd => imd.id == itemID
		);
		if(assetIndex >= 0)
        {
            return true;
        }
		return false;
	}

	/// <summary>
	/// Finds the pass among the player's items. When it has no expiration, 30 days from now is
	/// assigned. Days are counted from midnight today, so an expiry 1 day 15 hours away reports 1.
	/// When the player does not own the pass, daysRemaining is -1.
	/// </summary>
	bool ownsPass(string itemID, out int daysRemaining)
	{
		int assetIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex
		(
			imd => imd.id == itemID
		);
		if(assetIndex >= 0)
        {
        	ItemMetaData im = Singleton<GlobalGameController>.Instance.CurrentPlayer.items[assetIndex];
        	if(!im.expiration.HasValue)
            {
                im.expiration = DateTime.Now + new TimeSpan(30, 0, 0, 0);
            }
        	daysRemaining = (im.expiration.Value - System.DateTime.Today).Days;
            return true;
        }
		daysRemaining = -1;
		return false;
	}

	/// <summary>
	/// Passes are hidden whenever the current version runs under censorship.
	/// </summary>
	public bool canShowPass()
	{
		if(Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship)
        {
        	return false;
        }
		return true;
	}

}

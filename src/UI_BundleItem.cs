/*
 * Shop card for a bundle inside a bundle panel. init fills the name, description, sale tag and
 * contents, and hides the card when it has no bundle data or is not visible to the player. When a
 * store controller already exists, init starts WaitForStoreController, which waits for the Unity
 * IAP product matching BundleID. SetPrices then fills the localized price, discount tag and
 * cross-out, and enables purchasing. bundleMainImageString reads the main image url from the data
 * that init loaded.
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

public class UI_BundleItem : UI_PurchaseableBundle
{
	
	public TextMeshProUGUI bundleNameText;
	public Text bundleDescriptionText;
	public TextMeshProUGUI bundlePriceText;
	public Transform bundleItemPanel;
	public GameObject bundleItemPrefab;
    public Transform saleTag;
    public TextMeshProUGUI saleTagText;
    public GameObject crossoutGroup;
    public TextMeshProUGUI crossoutText;
    public Button purchaseButton;
    public GameObject loadingObject;

    [HideInInspector] public bool initialized = false;
    /// <summary>
    /// Holds the owning panel, which is asked to reinitialize the store when prices are missing.
    /// </summary>
    protected UI_BundlePanel myBundleShop;

    /// <summary>
    /// The catalog id, also used as the Unity IAP product id.
    /// </summary>
    public string BundleID
    {
        get
        {
            return cItem.ItemId;
        }
    }

    /// <summary>
    /// Both purchase-state methods do nothing on cards without a purchase button; the grey-scale
    /// value 1 greys the button and 0 restores it.
    /// </summary>
    public override void setCannotPurchase()
	{
        if (purchaseButton != null)
        {
            purchaseButton.interactable = false;
            foreach (UIToggleImageGreyScale t in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
            {
                t.SetGreyScale(1);
            }
        }
    }

	public override void setCanPurchase()
	{
        if (purchaseButton != null)
        {
            purchaseButton.interactable = true;
            foreach (UIToggleImageGreyScale t in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
            {
                t.SetGreyScale(0);
            }
        }
    }

	public virtual void init(StoreItem sItem, UI_BundlePanel bundlePanel)
	{
        myBundleShop = bundlePanel;
        
        cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
		cibi = cItem.Bundle;
        // Without a store controller no coroutine is started, so from here the card stays
        // non-purchasable.
        if (Purchaser.storeController == null)
        {
            setCannotPurchase();
        }
        else
        {
            // Run on the global controller so the wait continues even if this card is deactivated
            // below.
            Singleton<GlobalGameController>.Instance.StartCoroutine(WaitForStoreController());
        }
		if (cibi != null && hasTag(sItem, "ItemBundle"))
		{
			cData = PlayFabManager.deserializeString(cItem.CustomData);
			bundleNameText.text = getValue(getKey("Name"));
			bundleDescriptionText.text = getValue(getKey("Description"));
            if (saleTag != null)
            {
                // A non-empty SaleTagText shows the sale tag with that text; SetPrices may
                // overwrite it later with a percent label.
                string sSaleTagString = getValue("SaleTagText");
                if (string.IsNullOrEmpty(sSaleTagString))
                {
                    saleTag.gameObject.SetActive(false);
                }
                else
                {
                    saleTagText.text = sSaleTagString;
                    saleTag.gameObject.SetActive(true);
                }
            }
			clearPanel();
			displayItems(cibi.BundledItems);
			displayItems(cibi.BundledVirtualCurrencies);
			displayTableItems(cibi.BundledResultTables);
		}
		// cData stays null for items without bundle data or the ItemBundle tag, and such cards are
		// hidden.
		if (cData == null || !bundleIsVisibleToPlayer(cData))
		{
			gameObject.SetActive(false);
		}

        initialized = true;
	}

    IEnumerator WaitForStoreController()
    {
        if(Singleton<Purchaser>.Instance.NeedReinitialize || Purchaser.storeController.products.WithID(BundleID) == null)
        {
            loadingObject.SetActive(true);
            bundlePriceText.gameObject.SetActive(false);
            crossoutGroup.SetActive(false);
            myBundleShop.reinitLoadingStore(3f);
        }
        // The condition does not check storeController for null, relying on init starting this
        // only after the controller exists.
        yield return new WaitUntil(() => Purchaser.storeController.products.WithID(BundleID) != null);

        loadingObject.SetActive(false);
        bundlePriceText.gameObject.SetActive(true);
        crossoutGroup.SetActive(true);
        SetPrices();
    }

    /// <summary>
    /// A crossout group is required to show any discount. Empty CrossOutText hides the group, a
    /// numeric value is a percent off, and any other text is shown as given.
    /// </summary>
    void SetPrices()
    {
        Product cBase = Purchaser.storeController.products.WithID(BundleID);
        expPrice = decimal.ToSingle(cBase.metadata.localizedPrice);
        bundlePriceText.text = cBase.metadata.localizedPriceString;
        if(crossoutGroup != null)
        {
            string ST = getValue("CrossOutText");
            if (string.IsNullOrEmpty(ST))
            {
                crossoutGroup.gameObject.SetActive(false);
            }
            else
            {
                int i = 0;
                bool success = int.TryParse(ST, out i);
                if (success)
                {
                    if (saleTag != null)
                    {
                        // With a sale tag present, its text becomes the localized percent-off
                        // label, replacing any SaleTagText.
                        saleTagText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_tagOff, i);
                    }
                    // The currency sign is the price string's text before its first digit, or, when
                    // the string starts with a digit, after its last one, and keeps that side.
                    // For example, $4.99 with 20 gives 4.99 / 80 * 100 = 6.2375, truncated to 6,
                    // minus 0.01 = 5.99, shown as $5.99. A result not above the price uses the
                    // untruncated value instead.
                    float crossPrice = (int)(expPrice / (100 - i) * 100) - 0.01f;
                    if (crossPrice <= expPrice) crossPrice = expPrice / (100 - i) * 100;
                    string priceStr = cBase.metadata.localizedPriceString;
                    char[] digits = "0123456789".ToCharArray();
                    int k = priceStr.IndexOfAny(digits);
                    string cSign = k > 0 ? priceStr.Substring(0, k) : priceStr.Substring(priceStr.LastIndexOfAny(digits) + 1);
                    crossoutText.text = string.Format(k > 0 ? "{1}{0:N2}" : "{0:N2}{1}", crossPrice, cSign);
                }
                else
                {
                    crossoutText.text = ST;
                }
                crossoutGroup.gameObject.SetActive(true);
            }
        }
        setCanPurchase();
    }

	/// <summary>
	/// Same grouping as the bundle card: a, b, a gives one cell for a with count 2 and one for b
	/// with count 1, matched through the shared index i.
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
			// Ids containing random, in any case, show as one mystery hero cell with amount 1.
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
                // Hero items use the hero's dialog icon when a hero template exists.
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
	/// Result tables collapse into one mystery cell counting the tables.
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
	/// One cell per currency code, with its amount cast from uint to int.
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

	public void clearPanel()
	{
		foreach (Transform go in bundleItemPanel)
		{
			Destroy(go.gameObject);
		}
	}

    /// <summary>
    /// Returns the main image url from the custom data, or an empty string when absent; cData must
    /// already be set, so call it only after an init that found bundle data.
    /// </summary>
    public string bundleMainImageString()
    {
        string imStr;
        if (!cData.TryGetValue("image_url_main", out imStr)) imStr = string.Empty;
        return imStr;
    }
}

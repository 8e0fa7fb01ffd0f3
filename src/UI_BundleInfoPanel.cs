/*
 * Detail popup for one bundle card. init copies the card's name, description and price text, then
 * rebuilds its own content list from the card's loot cells, so the card must already be
 * initialized and priced. While copying, it gives pass cells positional tooltips and collects
 * whether any hero or costume is included, which selects the duplicate-item note. purchase
 * forwards to the card, and the two purchase-state methods restyle the button.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;

public class UI_BundleInfoPanel : UI_Panel
{
	[Header("Contents")]
	public Transform contentPanel;
	public GameObject bundleItemPrefab;
	public Sprite normalBG;
	public Sprite heroBG;

	[Header("Item Description")]
	public TextMeshProUGUI itemName;
	public Text itemDescription;
	public Text duplicateDescription;

	[Header("Costs")]
	public TextMeshProUGUI itemPrice;
	public Button purchaseButton;
	public TextMeshProUGUI purchaseButtonText;
	public Sprite buttonImage_canPress;
	public Sprite buttonImage_cannotPress;
	public Material buttonMaterial_canPress;
	public Material buttonMaterial_cannotPress;

	CatalogItem cItem;
	string itemID;
	string vCurrency;
	string catalog;
	string storeId;

	int expPrice;

	UI_BundleButton bundleButton;

	/// <summary>
	/// The duplicate note is reset to its default text and hidden on every open, and shown again
	/// only if the copied cells include a hero or costume.
	/// </summary>
	public void init(CatalogItem _cItem, UI_BundleButton _bundleButton)
	{
		cItem = _cItem;
		bundleButton = _bundleButton;
		//description
		duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_heroAndCostume;
		duplicateDescription.gameObject.SetActive(false);

		itemName.text = bundleButton.bundleNameText.text;
		itemDescription.text = bundleButton.getValue(bundleButton.getKey("Description"));
		if(cItem.Tags.Contains("Pass"))
		{
			// For a pass, the description reports instant and daily gems. For example, an instant
			// amount of 600 with MONTHLYGEM 100 formats as 500 instantly and 100 daily.
			itemDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantlyAndDaily, bundleButton.InstantAmount - Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM);
		}
		itemPrice.text = bundleButton.bundlePriceText.text;

		// call openPanel
		showPanel();
		clearPanel();
		copyBundleButtonContents(bundleButton);
		// Toggling the content panel and forcing a canvas update makes the layout rebuild with the
		// new cells in this same frame.
		contentPanel.gameObject.SetActive(false);
		contentPanel.gameObject.SetActive(true);
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Buying always goes through the card that opened the panel.
	/// </summary>
	public void purchase()
	{
		bundleButton.purchaseBundle();
	}

	/// <summary>
	/// Only children with a UI_LootTemplate are copied, and iter counts only those cells. Each copy
	/// takes the source's sprite, its name with its amount text, and its description.
	/// </summary>
	public void copyBundleButtonContents(UI_BundleButton bundleButton)
	{
		bool hero = false;
		bool costume = false;
		int iter = 0;
		foreach(Transform tr in bundleButton.bundleItemPanel)
		{
			UI_LootTemplate lt = tr.GetComponent<UI_LootTemplate>();
			if(lt != null)
			{
				var gob = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
				gob.transform.SetParent(contentPanel);
				gob.transform.localScale = Vector3.one;
				UI_LootTemplate template = gob.GetComponent<UI_LootTemplate>();
				template.lootImage.sprite = lt.lootImage.sprite;
				// An empty amount text is shown as x1, so single items still display a count.
				if(lt.lootAmount.text != string.Empty)
				{
					template.lootAmount.text = string.Format("{0} {1}", lt.Name, lt.lootAmount.text);
				}
				else
				{
					template.lootAmount.text = string.Format("{0} x1", lt.Name);
				}
				template.setToolTipText(lt.Description);

				if(lt.IsCostume)
				{
					// show duplicate message
					costume = true;
				}

				if(lt.IsHero)
				{
					// show duplicate message
					template.GetComponent<UI_TooltipHandler>().setHeroTooltip(PlayFabManager.deserializeString(cItem.CustomData), lt.heroID);
					hero = true;
				}

				// For passes, tooltips follow the card's order: the first cell is the instant
				// gems, the second the free ad, and the third the daily gems.
				if(cItem.Tags.Contains("Pass"))
				{
					if(iter == 0)
						template.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantly);
					if(iter == 1)
						template.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_freeAd);
					if(iter == 2)
						template.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_getDailyFor30Days);
				}
				iter++;
			}
		}
		if(costume || hero)
		{
			duplicateDescription.gameObject.SetActive(true);
		}
		// A bundle with both a hero and a costume uses the combined note; otherwise the note for
		// whichever one is present is used.
		if(costume && hero)
		{
			duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_heroAndCostume;
		}
		else if(costume && !hero)
		{
			duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_costume;
		}
		else if(!costume && hero)
		{
			duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_hero;
		}
	}

	public void clearPanel()
	{
		foreach (Transform go in contentPanel)
		{
			Destroy(go.gameObject);
		}
	}

	public void setCanPurchase()
	{
		purchaseButton.interactable = true;
		purchaseButton.image.sprite = buttonImage_canPress;
		purchaseButtonText.fontMaterial = buttonMaterial_canPress;
		purchaseButtonText.color = Color.white;
		purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;

		// A price of zero shows the free label in place of the purchase label.
		if (expPrice == 0)
		{
			purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.free;
		}
	}

	/// <summary>
	/// Swaps to the greyed sprite and material while keeping the purchase label.
	/// </summary>
	public void setCannotPurchase()
	{
		// assure it can't be purchased until everything is assured ready
		purchaseButton.interactable = false;
		purchaseButton.image.sprite = buttonImage_cannotPress;
		purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
		purchaseButtonText.color = new Color(220,220,220,1);
		purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
	}

}

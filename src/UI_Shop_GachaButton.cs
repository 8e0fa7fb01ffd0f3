/*
 * Drives one lucky-draw shop button. Once the item pool is ready, it looks up the catalog entry
 * "gacha_" plus GachaType and shows a sale banner taken from that entry's tags. It prices the
 * button in gems or coins, and switches to a free "xN" label when the player holds draw tickets or
 * unused tutorial draws. While the button is enabled, currency and draw events re-run the pricing.
 * Pressing the button passes the currency code, the price and the free-or-paid flag to the shared
 * purchase panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using TMPro;
using PlayFab;

public class UI_Shop_GachaButton : MonoBehaviour
{
    public string GachaType;

    public Image topImage;
    public Image botImage;

    public Image itemPriceImage;
    public TextMeshProUGUI itemPrice;

    public GameObject itemSpecialBanner;
    public TextMeshProUGUI itemSpecialText;

    public GameObject freeTag;
    public TextMeshProUGUI freeAmountText;

    private string internalID;

    private string vcCode;

    private Sprite myIcon;
    private CatalogItem myCatalogItem;
    /// <summary>
    /// Set to 0 whenever free draws are available, so GetPrice returns 0 for a free draw.
    /// </summary>
    private int expectedPrice;

    private ZombieRollerz.Item myItem;

    /// <summary>
    /// False when the draw will use held or tutorial draws instead of currency.
    /// </summary>
    private bool buyWithCurrency = true;

    private void OnEnable()
    {
        // The coroutine may suspend until the item pool initializes, but the handlers below are
        // attached at once and stay attached until OnDisable.
        StartCoroutine(this.setGacha());
        GatchaShop.onGachaSuccess += gachaSuccess;
        PlayFabManager.onAddLocalCurrencyCallback += setPriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback += setPriceColor;
        PlayFabManager.onVirtualCurrencyReceived += setPriceColor;
        PlayFabManager.onPlayerFinishLevelCallback += setPriceColor;
    }

    private void OnDisable()
    {
        GatchaShop.onGachaSuccess -= gachaSuccess;
        PlayFabManager.onAddLocalCurrencyCallback -= setPriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback -= setPriceColor;
        PlayFabManager.onVirtualCurrencyReceived -= setPriceColor;
        PlayFabManager.onPlayerFinishLevelCallback -= setPriceColor;
    }

    public int GetPrice()
    {
        return expectedPrice;
    }

    public string GetVCCode()
    {
        return vcCode;
    }

    public void gachaSuccess()
    {
        setPriceColor();
    }

    public IEnumerator setGacha()
    {
        yield return new WaitUntil(()=>Singleton<ItemPool>.Instance.initialized);

        internalID = "gacha_" + GachaType;

        setSale(getCatalogItem());

        myItem = Singleton<ItemPool>.Instance.items.Find(zri => zri.ItemId == internalID);

        if (myItem != null)
            myIcon = myItem.GetIconSprite();

        setPriceColor();
    }

    public CatalogItem getCatalogItem()
    {
        // Caches the first non-null lookup; a null result is not cached, so the next call looks it
        // up again.
        if (myCatalogItem == null)
        {
            myCatalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(internalID);
            return myCatalogItem;
        }
        return myCatalogItem;
    }

    /// <summary>
    /// Overload for callbacks that report success; a failed operation leaves the display unchanged.
    /// </summary>
    public void setPriceColor(bool successful)
    {
        if (successful)
            setPriceColor();
    }

    public void setPriceColor()
    {
        // Both codes are checked in turn, so an item priced in both GM and GC ends up showing GC.
        // An item with neither price leaves the button as it was.
        if (getCodePrice(getCatalogItem(), "GM") != 0)
        {
            setButtonItem("GM");
        }

        if (getCodePrice(getCatalogItem(), "GC") != 0)
        {
            setButtonItem("GC");
        }
    }

    private void setButtonItem(string code)
    {
        // The paid price and its colour are set first, then replaced below if free draws exist.
        // For example, 2 held tickets plus one unused matching tutorial draw give count 3, the
        // label "x3", white text and expectedPrice 0.
        expectedPrice = (int)getCodePrice(getCatalogItem(), code);
        itemPrice.text = expectedPrice.ToString();
        itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(code, (int)getCodePrice(getCatalogItem(), code));
        itemPriceImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(code);
        buyWithCurrency = true;
        vcCode = code;

        int count = getGachaInventory();

        count += getFreeTutorialGachaAmount();

        if (count > 0)
        {
            itemPrice.text = string.Format("x{0}",count);
            itemPrice.color = Color.white;
            buyWithCurrency = false;
            expectedPrice = 0;
            freeTag.SetActive(true);
            freeAmountText.text = string.Format("x{0}",count);
        }
        else
        {
            freeTag.SetActive(false);
        }
    }

    private int getFreeTutorialGachaAmount()
    {
        // Counts one for each tutorial flag still set whose tutorial ball has this button's
        // GachaType; slots 0, 1, 2 and 4 are checked.
        int count = 0;
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha1 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[0].gachaType == GachaType )
        {
            count += 1;
        }
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha2 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[1].gachaType == GachaType )
        {
            count += 1;
        }
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha3 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[2].gachaType == GachaType )
        {
            count += 1;
        }
        //bandaid fix
        try
        {
            // If reading the fifth slot throws, the exception is logged and the count so far is
            // returned.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha5 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[4].gachaType == GachaType)
            {
                count += 1;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        return count;
    }

    private int getGachaInventory()
    {
        // Returns the amount of the first entry whose id equals internalID, or 0 if there is none.
        foreach(ItemMetaData imd in Singleton<GlobalGameController>.Instance.CurrentPlayer.items)
        {
            if(imd.id.Equals(internalID))
            {
                return imd.amount;
            }
        }
        return 0;
    }

    public uint getCodePrice(CatalogItem item, string code)
    {
        if (item == null)
            return 0;

        uint price;
        // TryGetValue leaves price at 0 when the code is missing, so 0 means both "no item" and
        // "not sold for this currency".
        item.VirtualCurrencyPrices.TryGetValue(code, out price);
        
        return price;
    }

    private void setSale(CatalogItem cItem)
    {
        // The banner starts hidden and appears only for a tag beginning with SALE in any letter
        // case; if several tags match, the last one's text wins.
        itemSpecialBanner.SetActive(false);
        if (cItem == null || cItem.Tags == null)
            return;
        
        for(int i = 0; i < cItem.Tags.Count; i++)
        {
            if (cItem.Tags[i].Length >= 4 && cItem.Tags[i].Substring (0, 4).ToUpper ().CompareTo ("SALE") == 0)
            {
                string textValue;

                // The text after the prefix is passed through
                // CustomMethods.KeepAlphabeticalAndTransToLower and used as the key for the UI
                // text table. Without a matching entry the raw suffix is shown, so for the tag
                // "SALEHot" the banner would read "Hot".
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue ( CustomMethods.KeepAlphabeticalAndTransToLower( cItem.Tags[i].Substring (4, cItem.Tags[i].Length - 4)), out textValue)) {
                    itemSpecialText.text = textValue;
				}
				else {
                    itemSpecialText.text = cItem.Tags[i].Substring (4, cItem.Tags[i].Length - 4);
				}

                itemSpecialBanner.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Called by button
    /// </summary>
    public void OnPress()
    {
        // The panel receives expectedPrice, which is 0 for a free draw, next to the catalog price
        // for vcCode; buyWithCurrency tells it whether currency is spent.
        if (myItem == null)
            return;
        SingleInstance<UI_GachaRewardPanel>.Instance.gachaAnimation.setImage(topImage.sprite, botImage.sprite);
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setNonCatalogItem(vcCode, expectedPrice, myIcon, myItem.GetDisplayName(), myItem.GetDescription, 1, itemPriceImage.sprite, expectedPrice, (int)getCodePrice(getCatalogItem(),vcCode), true, buyWithCurrency, GachaType);
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setSpecialFlags(false, false);
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.updatePriceColor();
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.showPanel();
        
    }
}

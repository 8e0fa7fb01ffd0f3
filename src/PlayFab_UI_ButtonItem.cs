/*
 * Drives one store button. Callers fill in its text, amount, purchase data and stars, and while it
 * is enabled it keeps its price tint current by listening to PlayFabManager's static purchase,
 * currency and level-finish events. A click buys through PlayFabManager only when the local bank
 * covers the price. Each purchase result reaches every enabled button, and each one reacts only to
 * its own item ID. Limited items are marked sold out from the IDs recorded in the player's save,
 * and the description click gathers localized text for the shared purchase panel.
 */
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class PlayFab_UI_ButtonItem : MonoBehaviour
{
    public TextMeshProUGUI itemName, itemAmount;
    public UnityEngine.UI.Image itemImage;
    public TextMeshProUGUI itemPrice;
    public UnityEngine.UI.Image itemPriceImage;
    public GameObject itemSpecialBanner;
    public TextMeshProUGUI itemSpecialText;

    public Transform starPanel;
    public GameObject starPrefab;

    public bool isSoldOut = false;
    public bool isLimited = false;
    public bool isPotionShopItem = false;

    private CatalogItem myItem;
    /// <summary>
    /// These are set by setHiddenVars and passed unchanged to purchases and the description panel;
    /// vCurrency stays null until that call.
    /// </summary>
    private string itemID, vCurrency, catalog, storeId;
    private int amount;
    private int expPrice;
    private bool pureCurrency;

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so a disabled or destroyed
        // button stops receiving these static events.
        PlayFabManager.onPurchaseItem += onStorePurchase;
        PlayFabManager.onAddLocalCurrencyCallback += updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback += updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived += updatePriceColor;
        PlayFabManager.onPlayerFinishLevelCallback += updatePriceColor;

        // temp fix
        if (vCurrency != null)
        {
            // The balance may have changed while the button was unsubscribed, so the tint is
            // refreshed on enable, but only once setHiddenVars has supplied a currency code.
            updatePriceColor();
        }
    }

    private void OnDisable()
    {
        PlayFabManager.onPurchaseItem -= onStorePurchase;
        PlayFabManager.onAddLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived -= updatePriceColor;
        PlayFabManager.onPlayerFinishLevelCallback -= updatePriceColor;
    }

    public void setAmount(int amt, bool isPureCurrency)
    {
        amount = amt;
        pureCurrency = isPureCurrency;

        // && binds tighter than ||, so the count shows for a positive amount on a non-limited
        // item, or for any potion shop item even at zero: amount 3 non-limited gives "x3", amount
        // 3 limited gives empty, amount 0 potion shop gives "x0".
        if (amount > 0 && !isLimited || isPotionShopItem)
        {
            itemAmount.text = string.Format("x{0}", amt);
        }
        else
        {
            itemAmount.text = string.Empty;
        }
    }

    public void setHiddenVars(string itemId, string virtualCurrency, int expectedPrice, string catalogVersion, string storeID)
    {
        itemID = itemId;
        vCurrency = virtualCurrency;
        catalog = catalogVersion;
        storeId = storeID;
        expPrice = expectedPrice;
    }

    public void checkLimited()
    {
        if (isLimited)
        {
            // The flag is cleared first so it reflects only the current save. An ID missing from
            // hasPurchasedItems leaves the flag false, and this method does not rewrite the price
            // text.
            isSoldOut = false;
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Contains(itemID))
            {
                setSoldOut();
            }
        }
    }

    public void setSoldOut()
    {
        isSoldOut = true;
        itemPrice.text = Singleton<TextDatabase>.Instance.uielementData.soldout;
        itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        // Zero alpha hides the currency icon without deactivating it.
        itemPriceImage.color = new Color(0, 0, 0, 0);
    }

    public void onClickPurchase()
    {
        // A price equal to the balance passes; otherwise the click does nothing.
        if (hasEnoughCurrency(expPrice, vCurrency))
        {
            if (isLimited)
            {
                Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
            }
            else
            {
                Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
            }
        }
    }

    /// <summary>
    /// This runs on every enabled button for each purchase, so the loop matches the returned items
    /// against this button's own ID before touching the save.
    /// </summary>
    private void onStorePurchase(PlayFabManager.PurchaseItemResult result)
    {
        bool success = result.success;
        List<ItemInstance> itemList = result.itemList;

        if (!success)
            return;

        if (isLimited)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].ItemId == itemID)
                {
                    // Recording the ID before checkLimited is what makes checkLimited switch this
                    // button to sold out.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Add(itemID);
                    checkLimited();
                    break;
                }
            }
        }

        // This runs after any successful purchase, not just this item's, because spending changes
        // the balance that every price tint is judged against.
        updatePriceColor();
    }

    /// <summary>
    /// Overload for callbacks that carry a success flag; a failed operation leaves the tint
    /// unchanged.
    /// </summary>
    public void updatePriceColor(bool successful)
    {
        if (successful)
        {
            updatePriceColor();
        }
    }

    public void updatePriceColor()
    {
        // Sold-out limited items keep the too-poor tint set by setSoldOut instead of a tint
        // computed from the balance.
        if (isLimited && isSoldOut)
        {
            itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }
        else
        {
            itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, expPrice);
        }
    }

    public void OnClickDescription()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setSpecialFlags(isSoldOut, isLimited);

        CatalogItem ci = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);
        string itemName = ci.DisplayName;
        string itemDescription = ci.Description;

        // TryGetValue writes null to itemName when the key is missing, so every failing branch
        // below must assign the catalog name again. Lookup order for ID "pack.sword":
        // "pack.sword_n", then "sword_n", then ci.DisplayName.
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID + "_n", out itemName))
        {
            // sub-item name cannot be acquired -- try one more time with its own name
            int pos = itemID.LastIndexOf('.');

            // A character must follow the last dot. An ID with no dot, or one ending in a dot such
            // as "pack.", goes straight to the catalog name.
            if (pos >= 0 && pos + 1 < itemID.Length)
            {
                if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID.Substring(pos + 1) + "_n", out itemName))
                {
                    itemName = ci.DisplayName;
                }
            }
            else
            {
                itemName = ci.DisplayName;
            }
        }

        // Same three-step order as the name, with the "_d" suffix and ci.Description as the last
        // resort.
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID + "_d", out itemDescription))
        {
            // sub-item name cannot be acquired -- try one more time with its own name
            int pos = itemID.LastIndexOf('.');

            if (pos >= 0 && pos + 1 < itemID.Length)
            {
                if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID.Substring(pos + 1) + "_d", out itemDescription))
                {
                    itemDescription = ci.Description;
                }
            }
            else
            {
                itemDescription = ci.Description;
            }
        }

        // if item is a soulstone, display levelling stones for tooltips
        if (itemID.Contains("soulstone"))
        {
            // Soulstone descriptions come from the ItemPool entry and replace any text found
            // above; Find returns null when no pool item has this ID.
            Item i = Singleton<ItemPool>.Instance.items.Find(item => item.ItemId == itemID);

            itemDescription = i.GetDescription;
        }

        // expPrice is passed twice, once as the purchase price and once as the displayed price.
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setItem(itemID, vCurrency, expPrice, catalog, storeId, itemImage.sprite, itemName, itemDescription, amount, itemPriceImage.sprite, expPrice, pureCurrency);
    }

    public bool hasEnoughCurrency(int amount, string type)
    {
        // PlayFabManager.cCodeToCurrency turns the currency code into the bank key before the
        // balance lookup.
        return amount <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[Singleton<PlayFabManager>.Instance.cCodeToCurrency(type)];
    }

    public void initStarPanel(int amount)
    {
        if (starPanel == null)
            return;

        // Old stars are removed first so repeated calls don't pile them up. Unity defers Destroy
        // to the end of the frame, so the old objects still exist while the new ones are added.
        foreach (Transform t in starPanel)
        {
            Destroy(t.gameObject);
        }

        // An amount of zero or less leaves the panel empty.
        for (int i = 0; i < amount; i++)
        {
            GameObject g = Instantiate(starPrefab, transform.position, transform.rotation);
            g.transform.SetParent(starPanel);
            // SetParent keeps the world transform by default, which can change local scale, so
            // scale is reset to match the prefab under the panel.
            g.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Get Value from catalog item Custom Data
    /// </summary>
    public string getValue(string s)
    {
        if (myItem == null || myItem.CustomData == null)
        {
            return string.Empty;
        }

        string s2;
        // CustomData is re-parsed on every call. A missing item, missing custom data or missing
        // key all return an empty string.
        if (!PlayFabManager.deserializeString(myItem.CustomData.ToString()).TryGetValue(s, out s2))
        {
            return string.Empty;
        }

        return s2;
    }

    /// <summary>
    /// Get key prefixed with the language
    /// </summary>
    public string getKey(string s)
    {
        // For example, s "title" with a current language whose enum name is "Fr" yields
        // "Fr_title".
        return string.Format("{0}_{1}", Singleton<TextDatabase>.Instance.currentLanguage.ToString(), s);
    }

    /// <summary>
    /// Same format, with an explicit language instead of the current one.
    /// </summary>
    public string getKey(Language lang, string s)
    {
        return string.Format("{0}_{1}", lang.ToString(), s);
    }
}

using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Base of the shop's bundle cards: the catalog item, its bundle contents and custom data, and
/// the price in the store. Custom data texts are keyed by language first, e.g. "enUS_Name". A card
/// that is hidden tells onPurchaseableBundleHidden its bundle id.
/// </summary>
public abstract class UI_PurchaseableBundle : MonoBehaviour
{
    public static event Action<string> onPurchaseableBundleHidden;

    public CatalogItem cItem;
    public CatalogItemBundleInfo cibi;
    public Dictionary<string, string> cData;
    public float expPrice;
    // Set on the copy shown by the bundle promotion panel, which closes once it is bought.
    public bool IsPromotionItem;

    public static string S_getValue(Dictionary<string, string> data, string key)
    {
        string value;
        if (data == null || !data.TryGetValue(key, out value))
        {
            return string.Empty;
        }
        return value;
    }

    public string getValue(string key)
    {
        return S_getValue(cData, key);
    }

    /// <summary>
    /// The custom data key of a text in the player's language.
    /// </summary>
    public string getKey(string key)
    {
        return Singleton<TextDatabase>.Instance.currentLanguage + "_" + key;
    }

    public bool hasTag(StoreItem sItem, string tag)
    {
        CatalogItem item = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
        return item != null && item.Tags != null && item.Tags.Contains(tag);
    }

    /// <summary>
    /// A bundle is offered only in the languages it has a name for.
    /// </summary>
    public bool bundleIsVisibleToPlayer(Dictionary<string, string> data)
    {
        return !string.IsNullOrEmpty(S_getValue(data, getKey("Name")));
    }

    /// <summary>
    /// Buys the bundle with real money through the store.
    /// </summary>
    public void purchaseBundle()
    {
        Singleton<Purchaser>.Instance.BuyRealMoneyItem(cItem.ItemId);
        if (IsPromotionItem)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
        }
    }

    public abstract void setCannotPurchase();

    public abstract void setCanPurchase();

    protected virtual void OnDisable()
    {
        if (cItem != null && onPurchaseableBundleHidden != null)
        {
            onPurchaseableBundleHidden(cItem.ItemId);
        }
    }
}

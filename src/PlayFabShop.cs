/*
 * Lays out one PlayFab store as buttons under content when store data for its StoreID arrives, and
 * ignores data for other stores. clearChildrenAndDisplayPending empties the panel and shows the
 * pending indicator. Receiving the data clears the panel again, hides the indicator, builds the
 * buttons and then raises onStoreCompletedLoading with the store id. An item is skipped when it
 * has no catalog entry, when there is no prefab, or when it has no prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// A shop panel filled from one PlayFab store: a button for each store item, priced in the
/// item's first currency. onStoreCompletedLoading tells which store has been laid out.
/// </summary>
public class PlayFabShop : MonoBehaviour
{
    public static event Action<string> onStoreCompletedLoading;

    public string StoreID;
    public bool isLimited;
    public PlayFab_UI_ButtonItem itemPrefab;
    public Transform content;
    public GameObject pendingIndicator;

    public void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result)
    {
        if (result.storeID != StoreID)
        {
            return;
        }
        // Clearing first means a repeated result for this store replaces the buttons rather than
        // adding a second set.
        ClearChildren();
        if (pendingIndicator != null)
        {
            pendingIndicator.SetActive(false);
        }
        foreach (StoreItem storeItem in result.itemList)
        {
            CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId);
            if (catalogItem == null || itemPrefab == null)
            {
                continue;
            }
            // The store's own prices win unless they are null or empty. For example, store prices
            // {} with catalog prices {"GM":50} use the catalog.
            Dictionary<string, uint> prices = storeItem.VirtualCurrencyPrices != null && storeItem.VirtualCurrencyPrices.Count > 0 ? storeItem.VirtualCurrencyPrices : catalogItem.VirtualCurrencyPrices;
            if (prices == null)
            {
                continue;
            }
            foreach (KeyValuePair<string, uint> price in prices)
            {
                PlayFab_UI_ButtonItem button = Instantiate(itemPrefab, content);
                button.isLimited = isLimited;
                button.setHiddenVars(storeItem.ItemId, price.Key, (int)price.Value, PlayFabManager.catalogVersion, StoreID);
                button.itemName.text = Singleton<PlayFabManager>.Instance.FindItemFromCatalogItem(catalogItem).GetDisplayName();
                button.itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon(catalogItem.ItemImageUrl);
                button.itemPrice.text = price.Value.ToString();
                button.itemPriceImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(price.Key);
                // A pack of one currency shows that currency's amount, a bundle its number of items.
                bool pureCurrency = catalogItem.Tags != null && catalogItem.Tags.Contains("OnlyOneVC") && catalogItem.Bundle != null && catalogItem.Bundle.BundledVirtualCurrencies != null;
                // A pure currency pack shows its first bundled currency value, so {"GO":1000}
                // shows 1000. Otherwise a bundle shows its count of bundled items, and anything
                // else shows 1.
                int amount = pureCurrency ? (int)catalogItem.Bundle.BundledVirtualCurrencies.Values.FirstOrDefault() : catalogItem.Bundle != null && catalogItem.Bundle.BundledItems != null ? catalogItem.Bundle.BundledItems.Count : 1;
                button.setAmount(amount, pureCurrency);
                button.updatePriceColor();
                button.checkLimited();
                // Only the first price the dictionary yields gets a button, so each store item
                // gets at most one.
                break;
            }
        }
        // Raised even when no button was made, such as for an empty item list.
        if (onStoreCompletedLoading != null)
        {
            onStoreCompletedLoading(StoreID);
        }
    }

    /// <summary>
    /// Empties the shop and shows that new items are on their way.
    /// </summary>
    public void clearChildrenAndDisplayPending()
    {
        ClearChildren();
        if (pendingIndicator != null)
        {
            pendingIndicator.SetActive(true);
        }
    }

    private void ClearChildren()
    {
        if (content == null)
        {
            return;
        }
        // Counts down from the last child. Destroy takes effect only at the end of the frame, so
        // childCount stays the same during the loop.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}

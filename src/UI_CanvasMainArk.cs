/*
 * When PlayFabManager exists, Awake subscribes every PlayFabShop below this canvas, inactive ones
 * included, before requesting all stores. OnDestroy removes those subscriptions before the base
 * teardown.
 */
using UnityEngine;

public class UI_CanvasMainArk : SingleInstance<UI_CanvasMainArk>
{
    void Awake()
    {
        if (PlayFabManager.Instance != null)
        {
            foreach (PlayFabShop shop in GetComponentsInChildren<PlayFabShop>(true))
                PlayFabManager.onReceivedStoreData += shop.onStoreReceiveCurrencyItems;

            PlayFabManager.Instance.retrieveAllStores();
        }
    }

    protected override void OnDestroy()
    {
        if (PlayFabManager.Instance != null)
        {
            foreach (PlayFabShop shop in GetComponentsInChildren<PlayFabShop>(true))
                PlayFabManager.onReceivedStoreData -= shop.onStoreReceiveCurrencyItems;
        }

        base.OnDestroy();
    }
}

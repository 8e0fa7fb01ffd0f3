/*
 * Fills contentList with bundle buttons for the store named by StoreID. On enable it builds from
 * the cached store data if there is any, and otherwise shows a pending placeholder. It rebuilds
 * whenever store data for this StoreID arrives, once ItemPool has initialized. Each build
 * registers every store item with the purchaser as a consumable, then waits for all bundle items
 * and buttons to finish initializing before checkEmptyPanel shows the no-bundles text or hides the
 * parent. With loadEverything false, at most one featured bundle is shown, and the shop rebuilds
 * after each purchaser callback.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UI_BundleShop : MonoBehaviour
{
    /// <summary>
    /// The numeric values matter: loadStore casts the integer in a catalog item's "category" custom
    /// data to this enum.
    /// </summary>
    public enum bundleCategory
    {
        newPlayer,
        hero,
        heroStone,
        featured,
        special,
        unknown = 1000
    }

    /// <summary>
    /// With loadEverything false, loadStore shows the first store item that is in this list and not
    /// owned. Reaching this list's last entry also ends the search and shows it even when owned,
    /// unless it carries the Pass tag and canShowPass is false.
    /// </summary>
    private static List<string> featuredBundleLoadList = new List<string>{
        "com.landetra.pinballquest.bundle_newplayer",
        "com.landetra.pinballquest.bundle_newplayer_2",
        "com.landetra.pinballquest.bundle_gem_600",
        "com.landetra.pinballquest.bundle_gacha_bundle",
        "com.landetra.pinballquest.bundle_hero_blacksmith",
        "com.landetra.pinballquest.bundle_hero_twins",
        "com.landetra.pinballquest.adsremoval"
    };

    public string StoreID;

    /// <summary>
    /// Bundles whose catalog category differs are skipped, except in a featured shop, which accepts
    /// every category.
    /// </summary>
    public bundleCategory category;
    public bool loadEverything;

    public GameObject bundlePrefab;

    public Transform contentList;

    public Transform specialTransform;

    public GameObject noBundlesText;
    public GameObject parentObject;

    public bool           createNoBundlesObject = true;
    public bool           disableParentObjectIfNoBundles;

    [Header("Pending stuff")]
    public GameObject pendingPrefab;
    GameObject        pendingReference;
    /// <summary>
    /// Set while loadStoreCoroutine waits for ItemPool; store data arriving in that time is
    /// dropped, not queued.
    /// </summary>
    bool              coroutineWaiting;
    /// <summary>
    /// Lets reinitLoadingStore ignore calls that overlap a pending delay.
    /// </summary>
    protected bool    isReinitializingLoadingStore;

    /// <summary>
    /// The purchaser callback is subscribed only when loadEverything is false, matching OnDisable,
    /// so loadEverything must not change while the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        PlayFabManager.onReceivedStoreData += onStoreReceiveCurrencyItems;
        initLoadingStore();
        if (!loadEverything)
        {
            Purchaser.onPurchaserCallback += onReceivedPurchaserCallback;
        }
        UI_PurchaseableBundle.onPurchaseableBundleHidden += onBundleHidden;
    }

    private void OnDisable()
    {
        PlayFabManager.onReceivedStoreData -= onStoreReceiveCurrencyItems;
        if (!loadEverything)
        {
            Purchaser.onPurchaserCallback -= onReceivedPurchaserCallback;
        }
        UI_PurchaseableBundle.onPurchaseableBundleHidden -= onBundleHidden;
    }

    private void onReceivedPurchaserFailCallback(string reason)
    {
    }

    private void onReceivedPurchaserCallback(string productID)
    {
        if (!loadEverything)
        {
            initLoadingStore();
        }
    }

    private void onBundleHidden(string bundleID)
    {
        checkEmptyPanel();
    }

    private void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result)
    {
        // Results for other stores are ignored.
        if (!coroutineWaiting && result.storeID == StoreID)
        {
            StartCoroutine(loadStoreCoroutine(result));
        }
    }

    IEnumerator loadStoreCoroutine(PlayFabManager.ReceiveStoreDataResult result)
    {
        coroutineWaiting = true;

        // The purchaser is initialised by loadStore itself, once the store's products are added.
        yield return new WaitUntil(()=> Singleton<ItemPool>.Instance.initialized);

        loadStore(result);

        coroutineWaiting = false;
    }
    
    /// <summary>
    /// Returns the first child whose UI_BundleItem has the given BundleID, or null.
    /// </summary>
    private GameObject findBundleObject(string name)
    {
        foreach (Transform t in contentList)
        {
            if (t.GetComponent<UI_BundleItem>().BundleID == name)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds one bundle button under parentTransform instead of contentList, without the filtering
    /// that loadStore applies.
    /// </summary>
    public void createSeparateBundleButton(StoreItem sItem, Transform parentTransform)
    {
        CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
        Dictionary<string, string> customdata = PlayFabManager.deserializeString(catalogItem.CustomData);
        GameObject newItem = Instantiate(bundlePrefab, Vector3.zero, Quaternion.identity);
        newItem.transform.SetParent(parentTransform);
        newItem.transform.localScale = Vector3.one;
        newItem.GetComponent<UI_BundleButton>().init(sItem, this);
    }

    private void loadStore(PlayFabManager.ReceiveStoreDataResult data)
    {
        clearPanel();
        
        if (pendingReference != null)
        {
            Destroy(pendingReference);
        }
        // breakTime ends the loop right after a button is created. With loadEverything false,
        // every path that reaches creation sets it, so at most one button is built. For example,
        // if the player owns the first featured item in the store list but not the second, the
        // first is skipped and the second is shown.
        bool breakTime = false;
        foreach (StoreItem sItem in data.itemList)
        {
            if (!loadEverything)
            {
                if (!featuredBundleLoadList.Contains(sItem.ItemId) || Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem(sItem.ItemId))
                {
                    if (sItem.ItemId == featuredBundleLoadList[featuredBundleLoadList.Count - 1])
                    {
                        // A Pass-tagged last entry is shown only when canShowPass is true;
                        // otherwise the search moves on.
                        if (Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId).Tags.Contains("Pass"))
                        {
                            if(canShowPass())
                                breakTime = true;
                            else
                                continue;
                        }
                        else
                            breakTime = true;
                    }
                    else
                        continue;
                }
                else
                    breakTime = true;
            }
            
            CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
            Dictionary<string, string> customdata = PlayFabManager.deserializeString(catalogItem.CustomData);
            string bundleCategoryID;
            bundleCategory itemCategory = bundleCategory.unknown;
            int categoryIntValue;
            // A missing or unparsable category leaves unknown (1000), which only a featured shop
            // accepts.
            if (customdata.TryGetValue("category", out bundleCategoryID) && int.TryParse(bundleCategoryID, out categoryIntValue))
            {
                itemCategory = (bundleCategory)categoryIntValue;
            }

            if (category != itemCategory && category != bundleCategory.featured)
            {
                continue;
            }

            {
                GameObject newItem = Instantiate(bundlePrefab, Vector3.zero, Quaternion.identity);
                newItem.transform.SetParent(contentList);
                newItem.transform.localScale = Vector3.one;
                newItem.GetComponent<UI_BundleButton>().init(sItem, this);
            }

            if (breakTime)
                break;
        }

        // Every store item is registered, including items left out of the display.
        foreach (StoreItem sItem in data.itemList)
            Purchaser.Instance.addProduct(sItem.ItemId, ProductType.Consumable);

        // The coroutine runs up to its first yield now, so its snapshot of children includes the
        // buttons just created.
        StartCoroutine(checkInitialized());

        // While the purchaser reinitializes the buttons are disabled; the callback re-enables them
        // whatever its success argument.
        if (Purchaser.Instance.NeedReinitialize)
        {
            setAllBundlesToUnpurchaseable();
            Purchaser.Instance.InitPurchaser((success) => setAllBundlesToPurchaseable());
        }

    }

    public void setAllBundlesToUnpurchaseable()
    {
        UI_BundleButton bundle;
        foreach (Transform t in contentList)
        {
            bundle = t.GetComponent<UI_BundleButton>();
            if (bundle != null)
                bundle.setCannotPurchase();
        }
    }

    public void setAllBundlesToPurchaseable()
    {
        UI_BundleButton bundle;
        foreach (Transform t in contentList)
        {
            bundle = t.GetComponent<UI_BundleButton>();
            if(bundle != null)
                bundle.setCanPurchase();
        }
    }

    public void clearPanel()
    {
        foreach (Transform t in contentList)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Because clearPanel's Destroy is deferred, an old placeholder still reads as non-null and
    /// parented to contentList in this frame, so the reference is dropped and a fresh placeholder
    /// is made.
    /// </summary>
    public void initLoadingStore()
    {
        if (Singleton<PlayFabManager>.Instance.getStoreCache(StoreID) != null)
        {
            loadStore(Singleton<PlayFabManager>.Instance.getStoreCache(StoreID));
        }
        else
        {
            clearPanel();
            if (pendingReference != null && pendingReference.transform.parent == contentList)
            {
                pendingReference = null;
            }
            if (pendingReference == null)
            {
                pendingReference = Instantiate(pendingPrefab, contentList);
                pendingReference.transform.localScale = Vector3.one;
            }
        }
    }
    
    /// <summary>
    /// A call made while another is waiting returns at once, so the store reloads once per delay
    /// window.
    /// </summary>
    public IEnumerator reinitLoadingStore(float delay)
    {
        if (!isReinitializingLoadingStore)
        {
            isReinitializingLoadingStore = true;
            yield return new WaitForSeconds(delay);
            initLoadingStore();
            isReinitializingLoadingStore = false;
        }
    }

    /// <summary>
    /// Children are collected once and from active objects only, so an empty array passes its wait
    /// at once. Items are awaited first, then buttons.
    /// </summary>
    public IEnumerator checkInitialized()
    {
        UI_BundleItem[] bundleItems = GetComponentsInChildren<UI_BundleItem>();
        yield return new WaitUntil(()=>
        {
            for (int i = 0; i < bundleItems.Length; i++)
            {
                if (!bundleItems[i].initialized)
                {
                    return false;
                }
            }
            return true;
        });

        UI_BundleButton[] bundleButtons = GetComponentsInChildren<UI_BundleButton>();
        yield return new WaitUntil(() =>
        {
            for (int i = 0; i < bundleButtons.Length; i++)
            {
                if (!bundleButtons[i].initialized)
                {
                    return false;
                }
            }
            return true;
        });

        checkEmptyPanel();
    }

    /// <summary>
    /// Counts only children whose own activeSelf is true, so hidden bundles leave the panel empty.
    /// The parent is shown in every case except an empty panel with disableParentObjectIfNoBundles
    /// set.
    /// </summary>
    public void checkEmptyPanel()
    {
        bool isEmpty = true;
        foreach (Transform t in contentList)
        {
            if (t.gameObject.activeSelf)
            {
                isEmpty = false;
            }
        }
        if (isEmpty && createNoBundlesObject)
        {
            GameObject newNoBundleText = Instantiate(noBundlesText, Vector3.zero, Quaternion.identity);
            newNoBundleText.transform.SetParent(contentList);
            newNoBundleText.transform.localScale = Vector3.one;
            newNoBundleText.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.noBundles;
        }
        if (isEmpty && disableParentObjectIfNoBundles)
        {
            parentObject.SetActive(false);
        }
        else
        {
            parentObject.SetActive(true);
        }
    }

    /// <summary>
    /// Pass bundles are allowed unless the current version is flagged as under censorship.
    /// </summary>
    public bool canShowPass()
    {
        return !Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship;
    }
}

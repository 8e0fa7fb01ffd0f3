/*
 * Shop panel that lists purchasable items from one online store, split across three tabs by
 * catalog tags. Opening the panel or switching tabs calls initLoadingStore, which draws the list
 * at once from cached store data or shows a pending placeholder. onStoreReceiveCurrencyItems draws
 * a matching store result once the item pool is ready. loadStore rebuilds every row, picks each
 * row's prefab from its BundleStyle data and, in promotion mode, sends an extra copy of the
 * promoted item to the overlay's promotion panel. A coroutine then waits for the rows to
 * initialize and adds a no-bundles message if none are visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using TMPro;


public class UI_BundlePanel : UI_Panel {
    /// <summary>
    /// The bundles tab excludes items tagged HeroStoneBundle or Pass. The herostones tab takes
    /// HeroStoneBundle items without Pass. The cards tab takes anything tagged Pass.
    /// </summary>
    public enum filterType
    {
        bundles,
        herostones,
        cards
    }

    /// <summary>
    /// Also the key for the store cache; store results with any other ID are ignored.
    /// </summary>
    public string StoreID;
    public GameObject closeButton;
    public Transform contentList;
    public GameObject[] bundleItemPrefabs;

    [Header("Package Tab")]
    public Button button_package;
    public TextMeshProUGUI text_package;
    public Image myImage_package;
    public UI_NoticeDot packageDot;


    [Header("Herostone Tab")]
    public Button button_herostone;
    public TextMeshProUGUI text_herostone;
    public Image myImage_herostone;
    public UI_NoticeDot herostoneDot;

    [Header("Passes Tab")]
    public Button button_cards;
    public TextMeshProUGUI text_cards;
    public Image myImage_cards;
    public UI_NoticeDot cardsDot;

    [Header("Tab Images")]
    public Sprite tabOn;
    public Sprite tabOff;

    [Header("Pending stuff")]
    public GameObject pendingPrefab;
    /// <summary>
    /// Single pending placeholder, which may sit in this list or in the promotion panel's list.
    /// loadStore destroys it.
    /// </summary>
    GameObject pendingReference;
    public GameObject noBundlesText;

    /// <summary>
    /// Set while a load waits for the item pool; results that arrive during that wait are dropped,
    /// not queued.
    /// </summary>
    bool coroutineWaiting = false;

    /// <summary>
    /// Set by displayPromotionPanel and cleared by displayPanel; while it is set, loadStore also
    /// builds the promoted item for the overlay.
    /// </summary>
    bool loadPromotion = false;
    string promotionItemID;
    string promotionDialogue;

    filterType currentFilter = filterType.bundles;

    public bool canShowPass()
    {
        return !Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship;
    }

    /// <summary>
    /// Also lights the hero stone notice dot when the player's flag asks for it. The tab is allowed
    /// only once the hero stone tutorial flag is set.
    /// </summary>
    public bool canShowStones()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot)
        {
            herostoneDot.setDot(true, 1);
        }
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.heroStone;
    }

    public void disableButtons()
    {
        button_herostone.interactable = false;
        button_package.interactable = false;
        button_cards.interactable = false;

        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
    }

    /// <summary>
    /// This method never reactivates a hidden tab. It reapplies the highlight for the remembered
    /// filter without reloading.
    /// </summary>
    public void enableButtons()
    {
        if (!canShowPass()){ button_cards.gameObject.SetActive(false); }
        if (!canShowStones()) { button_herostone.gameObject.SetActive(false); }
        button_herostone.interactable = true;
        button_package.interactable = true;
        button_cards.interactable = true;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
        if (currentFilter == filterType.bundles) { setPackageButton(); }
        if (currentFilter == filterType.herostones) { setHerostoneButton(); }
        if (currentFilter == filterType.cards) { setCardButton(); }
    }

    void setPackageButton()
    {
        currentFilter = filterType.bundles;
        myImage_package.sprite = tabOn;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
    }

    /// <summary>
    /// Choosing this tab clears the player's dot flag and the tab's dot, then has the map canvas
    /// recount its bundle notice dots.
    /// </summary>
    void setHerostoneButton()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot = false;
        herostoneDot.setDot(false, 0);

        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountBundleNoticeDots();


        currentFilter = filterType.herostones;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOn;
        myImage_cards.sprite = tabOff;
    }

    void setCardButton()
    {
        currentFilter = filterType.cards;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOn;
    }

    /// <summary>
    /// Tab buttons set the filter and then reload, so with a cached store the list is rebuilt at
    /// once.
    /// </summary>
    public void pressPackageButton()
    {
        setPackageButton();
        initLoadingStore();
    }

    public void pressHerostoneButton()
    {
        setHerostoneButton();
        initLoadingStore();
    }

    public void pressCardButton()
    {
        setCardButton();
        initLoadingStore();
    }

    void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result)
    {
        // Example: a result for another store ID, or one that arrives while a load is already
        // waiting, starts nothing.
        if (!coroutineWaiting && result.storeID == StoreID)
        {
            StartCoroutine(loadStoreCoroutine(result));
        }
    }

    IEnumerator loadStoreCoroutine(PlayFabManager.ReceiveStoreDataResult result)
    {
        coroutineWaiting = true;
        yield return new WaitUntil(() => Singleton<ItemPool>.Instance.initialized);
        loadStore(result);
        coroutineWaiting = false;
        yield break;
    }

    /// <summary>
    /// Linear search by BundleID that returns the first matching row or null; every child is
    /// expected to carry UI_BundleItem.
    /// </summary>
    GameObject findBundleObject(string name)
    {
        foreach(Transform child in contentList)
        {
            if(child.GetComponent<UI_BundleItem>().BundleID == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    void loadStore(PlayFabManager.ReceiveStoreDataResult data)
    {
        // enableButtons restores the tabs before clearPanel removes the old rows, including any
        // no-bundles text.
        enableButtons();
        clearPanel();
        if (pendingReference != null)
        {
            Destroy(pendingReference);
        }

        GameObject promotedBundle = null;
        StoreItem promotedStore = null;

        foreach (PlayFab.ClientModels.StoreItem si in data.itemList)
        {
            // Every store item is looked up, even when it is not shown, so the promoted item can
            // be found while another tab is selected.
            CatalogItem storeItemDetail = Singleton<PlayFabManager>.Instance.getCatalogItem(si.ItemId);
            Dictionary<string, string> customData = PlayFabManager.deserializeString(storeItemDetail.CustomData);
            bool createItem = false;
            if (currentFilter == filterType.bundles)
            {
                if (!storeItemDetail.Tags.Contains("HeroStoneBundle") && !storeItemDetail.Tags.Contains("Pass"))
                {
                    createItem = true;
                }
            }
            else if (currentFilter == filterType.herostones)
            {
                if (storeItemDetail.Tags.Contains("HeroStoneBundle") && !storeItemDetail.Tags.Contains("Pass"))
                {
                    createItem = true;
                }
            }
            else if (currentFilter == filterType.cards)
            {
                if (storeItemDetail.Tags.Contains("Pass"))
                {
                    createItem = true;
                }
            }

            // BundleStyle selects the prefab index: text that does not parse falls back to 0, and
            // "2" picks bundleItemPrefabs[2]. A number outside the array throws an index error.
            GameObject bundlePrefab = bundleItemPrefabs[0];
            int styleResult;
            string styleStr = UI_PurchaseableBundle.S_getValue(customData, "BundleStyle");
            int style = 0;
            bool isStyleInt = int.TryParse(styleStr, out styleResult);            
            if (!isStyleInt)
            {
                style = 0;
                bundlePrefab = bundleItemPrefabs[style];
            }
            else
            {
                style = styleResult;
                bundlePrefab = bundleItemPrefabs[style];
            }

            // The promoted item is matched by ItemId; if it appears more than once, the last match
            // wins.
            if (loadPromotion)
            {
                if (si.ItemId == promotionItemID)
                {
                    promotedBundle = bundlePrefab;
                    promotedStore = si;
                }
            }

            if (createItem)
            {
                GameObject go = MonoBehaviour.Instantiate(bundlePrefab, Vector3.zero, Quaternion.identity);
                // SetParent keeps the world transform by default, so the local scale is reset to
                // one afterward.
                go.transform.SetParent(contentList);
                go.transform.localScale = Vector3.one;
                go.GetComponent<UI_BundleItem>().init(si, this);
            }
        }
        closeButton.SetActive(true);

        // checkEmptyPanel runs only after every row reports that it is initialized.
        StartCoroutine(checkInitialized());

        if (loadPromotion)
        {
            if (promotedBundle != null && promotedStore != null)
            {
                // The promotion copy is never parented to this list; it is handed to the overlay's
                // promotion panel and flagged as a promotion item.
                GameObject go = MonoBehaviour.Instantiate(promotedBundle);
                go.GetComponent<UI_BundleItem>().init(promotedStore, this);
                go.GetComponent<UI_BundleItem>().IsPromotionItem = true;
                SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.loadItem(go);
            }
            else
            {
                SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
            }
        }

    }

    protected bool isReinitializingLoadingStore = false;
    /// <summary>
    /// Waits delay seconds and then reloads; a call made while one is pending ends at once, so
    /// overlapping requests collapse into the first.
    /// </summary>
    public IEnumerator reinitLoadingStore(float delay)
    {
        if(!isReinitializingLoadingStore)
        {
            isReinitializingLoadingStore = true;
            yield return new WaitForSeconds(delay);
            initLoadingStore();
            isReinitializingLoadingStore = false;
        }
    }

    public void setAllBundlesToUnpurchaseable()
    {
        // Children without UI_BundleItem are skipped.
        foreach (Transform child in contentList)
        {
            UI_BundleItem bundleItem = child.GetComponent<UI_BundleItem>();
            if (bundleItem != null)
            {
                bundleItem.setCannotPurchase();
            }
        }
    }

    public void setAllBundlesToPurchaseable()
    {
        foreach (Transform child in contentList)
        {
            UI_BundleItem bundleItem = child.GetComponent<UI_BundleItem>();
            if (bundleItem != null)
            {
                bundleItem.setCanPurchase();
            }
        }
    }

    public void clearPanel()
    {
        foreach (Transform child in contentList)
        {
            // Destroy takes effect at the end of the frame, so the old rows stay children until
            // then.
            Destroy(child.gameObject);
        }
    }

    public void displayPanel()
    {
        // A normal opening turns off promotion mode and locks the tabs; loadStore unlocks them
        // once the data is drawn.
        loadPromotion = false;
        disableButtons();
        initLoadingStore();
        showPanel();
    }

    public void displayPromotionPanel(string promotedItemID, string dialogueID)
    {
        loadPromotion = true;
        promotionItemID = promotedItemID;
        promotionDialogue = dialogueID;

        // Uses the cache when it is present. Otherwise the placeholder goes into the promotion
        // panel's list, which loadStore fills once the store arrives.
        if (Singleton<PlayFabManager>.Instance.getStoreCache(StoreID) != null)
        {
            loadStore(Singleton<PlayFabManager>.Instance.getStoreCache(StoreID));
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.clearPanel();
            if (pendingReference == null)
            {
                pendingReference = MonoBehaviour.Instantiate(pendingPrefab, SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.contentList);
                pendingReference.transform.localScale = Vector3.one;
            }
        }

        SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.showPanel();
    }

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
                pendingReference = MonoBehaviour.Instantiate(pendingPrefab, contentList);
                pendingReference.transform.localScale = Vector3.one;
            }
        }
    }

    public void hidePanel()
    {
        // Rows are destroyed on hide, so reopening always rebuilds them from store data.
        clearPanel();
        base.hidePanel();
    }

    public IEnumerator checkInitialized()
    {
        // The rows are captured once, so the wait covers only the active rows present at this
        // moment.
        UI_BundleItem[] bundleItems = GetComponentsInChildren<UI_BundleItem>();
        yield return new WaitUntil(() =>
        {
            for (int i = 0; i < bundleItems.Length; ++i)
            {
                if (!bundleItems[i].initialized)
                {
                    return false;
                }
            }
            return true;
        } );
        checkEmptyPanel();
        yield break;
    }

    public void checkEmptyPanel()
    {
        // Only active children count, so a list that is empty or holds only inactive rows gets the
        // no-bundles message.
        bool isEmpty = true;
        foreach (Transform child in contentList)
        {
            if (child.gameObject.activeSelf)
            {
                isEmpty = false;
            }
        }

        if(isEmpty)
        {
            GameObject go = MonoBehaviour.Instantiate(noBundlesText, Vector3.zero, Quaternion.identity);
            go.transform.SetParent(contentList);
            go.transform.localScale = Vector3.one;
            go.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.noBundles;
        }

    }

}

/*
 * Decides which in-app bundle to promote and shows it once the map is ready and no reward, gacha,
 * interlude or tutorial screen is in the way. checkConditions starts a single waiting coroutine,
 * which then runs checkConditionsAndLoadPromotion. That method tests eight numbered conditions
 * against player progress, counters and flags, and each condition that fires stamps its own slot
 * of promotionConditionList. canShowCondition reads those slots to hold each condition back for
 * 604800 units of getRealTimeInvestment. loadPromotion hands the chosen product to the bundle
 * panel only if the store controller knows it, and the remaining methods manage bundle children
 * under contentList.
 */
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_BundlePromotionPanel : UI_Panel
{
    /// <summary>
    /// Parent of the bundle objects handled by loadItem, clearPanel and the purchaseable toggles;
    /// the toggles skip any child without a UI_BundleItem.
    /// </summary>
    public Transform contentList;

    /// <summary>
    /// True while conditionCheckCoroutine is waiting, so repeated checkConditions calls don't start
    /// a second coroutine; it is cleared before the conditions run, so the next call can start a
    /// fresh wait.
    /// </summary>
    bool isRunning;
    /// <summary>
    /// Players whose farthest level point is 6 or less get nothing. Every condition also needs a
    /// point of at least 8, either directly or through the payment-point flags that
    /// canShowCondition requires for conditions 0 to 3.
    /// </summary>
    public void checkConditions()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId <= 6)
            return;

        if (!isRunning)
        {
            StartCoroutine(conditionCheckCoroutine());
        }
    }

    IEnumerator conditionCheckCoroutine()
    {
        isRunning = true;
        // MapManager may not exist yet when this starts, so this wait must come before the next
        // one dereferences it.
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance != null);
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.Initialized);

        // The predicate is re-read every frame, so the coroutine resumes only in a frame where
        // none of these overlays is visible in the hierarchy.
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy
            || SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy
            || Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled
            || SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy);

        // These waits check each panel's own activeSelf flag one after another; each is tested
        // only after the previous one has passed, so a panel already passed can open again without
        // blocking. The gacha panels are checked only here.
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_RewardPanel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_GachaRewardPanel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_GachaReward10Panel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeSelf);

        // Promotions are also held back during the in-map tutorial.
        yield return new WaitWhile(() => SingleInstance<MapManager>.Instance.inMapTutorial);
        isRunning = false;

        checkConditionsAndLoadPromotion();
    }

    /// <summary>
    /// Evaluates all conditions in a fixed order within one frame, and more than one can fire and
    /// call loadPromotion in the same pass. Conditions 0 and 1 apply only when ValueToDate is at
    /// least 99, and conditions 2 and 3 only when it is exactly 0, so values from 1 to 98 reach
    /// neither pair. Conditions 4 to 7 ignore ValueToDate.
    /// </summary>
    void checkConditionsAndLoadPromotion()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.ValueToDate >= 99)
        {
            // Condition 0 needs at least one recorded loss, a clear cooldown and a farthest point
            // above 15. Its cooldown and the loss counter are reset as soon as it passes, even if
            // no hero qualifies or no product matches.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount >= 1 && canShowCondition(0) && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId > 15)
            {
                setConditionTime(0);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount         = 0;
                ZombieRollerz.Item stone;

                int heroId = -1;
                // Picks the first hero in inventory order that is at max level but below max tier,
                // has a soul stone item in ItemPool, and owns fewer stones than
                // Hero.NextTierSoulStone(Tier + 1).
                foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                {
                    if (h.Level == h.MaxLevel && h.Tier < h.MaxTier)
                    {
                        stone = Singleton<ItemPool>.Instance.items.Find((itm) => itm is SoulStone && ((SoulStone)itm).heroID.Equals(h.ID));
                        if (stone != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId) < Hero.NextTierSoulStone(h.Tier + 1))
                        {
                            heroId = h.ID;
                            break;
                        }
                    }
                }

                Debug.LogFormat("Show Promotion 0: {0}", heroId);

                // Only these six hero IDs map to a stone bundle; any other ID, including -1 when
                // no hero qualified, shows nothing.
                if (heroId == 10001)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_fireknight", "c0_d49");

                if (heroId == 10002)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_polarbear", "c0_d49");

                if (heroId == 10003)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_clown", "c0_d49");

                if (heroId == 10004)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_blacksmith", "c0_d49");

                if (heroId == 10006)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_twins", "c0_d49");

                if (heroId == 10008)
                    loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_alien", "c0_d49");
            }

            //Condition 2: 玩家点进商店，但是没购买
            if (Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount >= 3 && canShowCondition(1) && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.adsremoval"))
            {
                // Condition 1 needs at least 3 store visits without a purchase and the ads-removal
                // product not owned; the visit counter isn't reset here, so only the cooldown
                // spaces out repeats.
                Debug.Log("Show Promotion 1");
                setConditionTime(1);
                loadPromotion(1, "com.landetra.pinballquest.adsremoval", "c0_d49");
            }
        }

        //Condition 3: 玩家出局3次
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.ValueToDate == 0)
        {
            // Condition 2 needs three or more losses and the new-player bundle not owned. The loss
            // counter is shared with condition 0 and is reset to 0 when this fires.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount >= 3 && canShowCondition(2) && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
            {
                Debug.Log("Show Promotion 2");
                setConditionTime(2);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount         = 0;
                loadPromotion(2, "com.landetra.pinballquest.bundle_newplayer", "c0_d49");
            }

            //Condition 4: 玩家没充值，点进商店
            if (Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount >= 3 && canShowCondition(3) && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
            {
                // Condition 3 uses the same store-visit counter as condition 1 but offers the
                // new-player bundle instead, with its own cooldown slot.
                Debug.Log("Show Promotion 3");
                setConditionTime(3);
                loadPromotion(3, "com.landetra.pinballquest.bundle_newplayer", "c0_d49");
            }
        }

        // Condition 4 offers a hero bundle after a borrowed hero expired. Because of Mathf.Abs a
        // negative stored ID matches too, so -10006 selects the 10006 branch. Each branch zeroes
        // expiredBorrowedHero, so the later branches' Abs test fails and at most one fires; if
        // none matches, the field and cooldown stay untouched and the check repeats next time.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero != 0 && canShowCondition(4) && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId > 13)
        {
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10004) && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero) == 10004
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_blacksmith"))
            {
                Debug.Log("Show Promotion 4: 10004");
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                loadPromotion(4, "com.landetra.pinballquest.bundle_hero_blacksmith", "c0_d49");
                setConditionTime(4);
            }

            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10006) && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero) == 10006
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_twins"))
            {
                Debug.Log("Show Promotion 4: 10006");
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                loadPromotion(4, "com.landetra.pinballquest.bundle_hero_twins", "c0_d49");
                setConditionTime(4);
            }

            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10008) && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero) == 10008
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_alien"))
            {
                Debug.Log("Show Promotion 4: 10008");
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                loadPromotion(4, "com.landetra.pinballquest.bundle_hero_alien", "c0_d49");
                setConditionTime(4);
            }
        }

        // Condition 5 fires once, because FirstPaymentPoint is set even when the new-player bundle
        // is already owned and nothing is shown. This flag is one of the two that canShowCondition
        // needs for conditions 0 to 3.
        if (canShowCondition(5) && !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 8)
        {
            Debug.Log("Show Promotion 5");
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint = true;
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
                loadPromotion(5, "com.landetra.pinballquest.bundle_newplayer", "c0_d49");
            setConditionTime(5);
        }

        // Condition 6 works like condition 5, at farthest point 13 and with SecondPaymentPoint.
        // When it shows its bundle it also stamps slot 4, which holds condition 4 back for a full
        // cooldown.
        if (canShowCondition(6) && !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 13)
        {
            Debug.Log("Show Promotion 6");
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint = true;
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_twins"))
            {
                loadPromotion(6, "com.landetra.pinballquest.bundle_hero_twins", "c0_d49");
                setConditionTime(4);
            }
            setConditionTime(6);
        }

        // Condition 7 offers a stone bundle at farthest point 15 or more.
        if (canShowCondition(7) && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 15)
        {
            ZombieRollerz.Item stone;

            int heroId = -1;
            int maxRank = -1;

            // Uses the same eligibility test as condition 0, but keeps the eligible hero with the
            // highest Star; the strict comparison keeps the first of equal stars.
            foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
            {
                if(h.Level == h.MaxLevel && h.Tier < h.MaxTier)
                {
                    stone = Singleton<ItemPool>.Instance.items.Find((itm) => itm is SoulStone && ((SoulStone)itm).heroID.Equals(h.ID));
                    if(stone != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId) < Hero.NextTierSoulStone(h.Tier + 1) && maxRank < h.Star)
                    {
                        maxRank = h.Star;
                        heroId = h.ID;
                    }
                }
            }

            // On the first pass ThirdPaymentPoint is set and slot 0 is stamped, which holds
            // condition 0 back. If no hero qualified, the hero with the highest Level is chosen
            // instead: the first of any ties, and none if every level is 0.
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_ThirdPaymentPoint)
            {
                setConditionTime(0);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_ThirdPaymentPoint         = true;
                if (heroId == -1)
                {
                    int maxLv = 0;
                    foreach(Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                    {
                        if(h.Level > maxLv)
                        {
                            heroId = h.ID;
                            maxLv  = h.Level;
                        }
                    }
                }
            }

            // Slot 7 is stamped only when a hero was found, so with no hero the condition is
            // evaluated again on the next pass.
            if (heroId != -1)
            {
                Debug.LogFormat("Show Promotion 7:{0}", heroId);
                setConditionTime(7);

                if (heroId == 10001)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_fireknight", "c0_d49");

                if (heroId == 10002)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_polarbear", "c0_d49");

                if (heroId == 10003)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_clown", "c0_d49");

                if (heroId == 10004)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_blacksmith", "c0_d49");

                if (heroId == 10006)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_twins", "c0_d49");

                if (heroId == 10008)
                    loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_alien", "c0_d49");
            }
        }
    }

    /// <summary>
    /// Shows the promotion only when the store controller and its product collection exist and
    /// contain promotedItemID. Otherwise it returns silently after the caller has already stamped
    /// its cooldown. Clearing contentList and the analytics event happen only on the shown path.
    /// </summary>
    public void loadPromotion(int promotionID, string promotedItemID, string dialogueID)
    {
        if (Purchaser.storeController != null && Purchaser.storeController.products != null && Purchaser.storeController.products.WithID(promotedItemID) != null)
        {
            clearPanel();
            AnalyticsManager.onPromotionShownEvent(promotionID, promotedItemID);
            SingleInstance<UI_CanvasOverlay>.Instance.BundlePanel.displayPromotionPanel(promotedItemID, dialogueID);
        }
    }

    /// <summary>
    /// Resetting localScale undoes the scale change SetParent makes to keep world size. If the
    /// purchaser needs reinitializing, every bundle is disabled until InitPurchaser's callback
    /// re-enables them, whatever its success argument.
    /// </summary>
    public void loadItem(GameObject obj)
    {
        obj.transform.SetParent(contentList);
        obj.transform.localScale = Vector3.one;
        if (Purchaser.Instance.NeedReinitialize)
        {
            setAllBundlesToUnpurchaseable();
            Purchaser.Instance.InitPurchaser((success) => setAllBundlesToPurchaseable());
        }
    }

    public void setAllBundlesToUnpurchaseable()
    {
        UI_BundleItem bundle;
        foreach (Transform t in contentList)
        {
            bundle = t.GetComponent<UI_BundleItem>();
            if (bundle != null)
                bundle.setCannotPurchase();
        }
    }

    public void setAllBundlesToPurchaseable()
    {
        UI_BundleItem bundle;
        foreach (Transform t in contentList)
        {
            bundle = t.GetComponent<UI_BundleItem>();
            if (bundle != null)
                bundle.setCanPurchase();
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children stay in contentList for the
    /// rest of the current frame.
    /// </summary>
    public void clearPanel()
    {
        foreach (Transform t in contentList)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Stamps slot index with the current getRealTimeInvestment value. A missing or too-short list
    /// is first replaced by an eight-slot array filled with -604800, with existing values copied
    /// over. For example, a 5-slot list stamped at index 6 keeps slots 0 to 4, and slots 5 and 7
    /// get -604800.
    /// </summary>
    public void setConditionTime(int index)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length <= index)
        {
            float[] newConditions = { -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f };

            for (int i = 0; Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList != null && i < Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length; i++)
            {
                newConditions[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[i];
            }
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList = newConditions;
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[index] = (float)Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment();
    }

    /// <summary>
    /// Returns true when the current value exceeds the slot's stamp by more than 604800, and
    /// conditions 0 to 3 also need both payment-point flags. A never-stamped slot holds -604800, so
    /// a value of 1 gives 1 - (-604800) = 604801 and passes, while 0 does not.
    /// </summary>
    public bool canShowCondition(int index)
    {
        if (index <= 3)
        {
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint || !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint)
                return false;
        }

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length <= index)
        {
            float[] newConditions = { -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f };

            for (int i = 0; Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList != null && i < Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length; i++)
            {
                newConditions[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[i];
            }
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList = newConditions;
        }

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment() - Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[index] > 604800)   //168
        {
            return true;
        }
        return false;
    }
}

/*
 * Snapshots and restores the limited shop's state: the PlayFabManager timer, the last refresh
 * time, the slot items, the purchased item ids and the refreshes left. createCurrentState copies
 * both lists into new lists, so items later added to or removed from the save do not change the
 * snapshot; the entries themselves are not cloned one by one. restoreStateTo puts the snapshot's
 * own list objects back into the save, so after a restore the save and the snapshot share those
 * lists and changes to either show in both.
 */
using System.Collections.Generic;

public class limitedTimeStoreState
{
    public float m_limitedStoreTimer;
    public int m_lastRefreshLimitedShopTimeSeconds;
    public List<LimitedStoreItemMeta> m_limitedStoreItems;
    public List<string> m_purchasedItems;
    public int m_refreshLimitedStoreTimesLeft;

    public static limitedTimeStoreState createCurrentState()
    {
        limitedTimeStoreState ltss = new limitedTimeStoreState();
        ltss.m_limitedStoreTimer = Singleton<PlayFabManager>.Instance.limitedStoreTimer;
        ltss.m_lastRefreshLimitedShopTimeSeconds = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds;
        ltss.m_limitedStoreItems = new List<LimitedStoreItemMeta>(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems);
        ltss.m_purchasedItems = new List<string>(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems);
        ltss.m_refreshLimitedStoreTimesLeft = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft;
        return ltss;
    }

    public static void restoreStateTo(limitedTimeStoreState ltss)
    {
        Singleton<PlayFabManager>.Instance.limitedStoreTimer = ltss.m_limitedStoreTimer;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds = ltss.m_lastRefreshLimitedShopTimeSeconds;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems = ltss.m_limitedStoreItems;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems = ltss.m_purchasedItems;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft = ltss.m_refreshLimitedStoreTimesLeft;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's side of the PlayFab client: sign-in, title data, the catalog and store caches, the
/// player's inventory and virtual currencies (kept in the player's bank), statistics, the user
/// data that holds the save, and the server clock with the shop and vitality timers. Calls are
/// answered on later frames through the events below. Server-side logic runs as cloud script.
/// </summary>
public class PlayFabManager : Singleton<PlayFabManager>
{
    public class ReceiveStoreDataResult
    {
        public string storeID;
        public List<StoreItem> itemList = new List<StoreItem>();
    }

    public class PurchaseItemResult
    {
        public bool success;
        public List<ItemInstance> itemList = new List<ItemInstance>();
    }

    public class ModifyItemUsesResult
    {
        public bool success;
        public string itemInstanceId;
        public int remainingUses;
    }

    public class FriendInfoResult
    {
        public string titleInfo;
        public PlayerSave.HerosData heroData;
        public PlayerSave.BasicData basicData;
        public string signature;
    }

    /// <summary>
    /// Catalog items the energy panel and the survival ticket shop sell.
    /// </summary>
    public class MiscItemData
    {
        public CatalogItem energyPanelVitalityItem;
        public CatalogItem energyPanelVitalityItem_Free;
        public CatalogItem survivalTicketItem;
    }

    public enum dicType
    {
        none,
        heroData
    }

    public delegate void OnUpgradeSkillDust(bool result, string skillId, int skillLevel);

    public static event Action<string, int, bool> onSubtractCurrencyCallback;
    public static event Action onAddLocalCurrencyCallback;
    public static event Action onSubtractLocalCurrencyCallback;
    public static event Action onVirtualCurrencyReceived;
    public static event Action<bool> onPlayerFinishLevelCallback;
    public static event Action<ReceiveStoreDataResult> onReceivedStoreData;
    public static event Action<PurchaseItemResult> onPurchaseItem;
    public static event Action<bool> onMiscPurchase;
    public static event Action<bool> OnUploadedTitleData;
    public static event Action<bool> OnResetData;
    public static event Action<bool> OnResetInventory;
    public static event Action<ModifyItemUsesResult> OnModifiedItemUses;
    public static event Action<LoginRewardBundle, bool> onRetrievedLoginRewards;

    public const string titleKey_activity = "Activities";
    public const string titleKey_loginRewards = "LoginRewards";
    public const string catalogVersion = "main";

    // save sections kept as user data, by key; the zipped ones go through PlayerSaveZipper
    private static readonly string[] zippedKeys = { "zombie", "questBasic", "questProgress" };

    public string PlayFabId { get; private set; }
    public string CustomId { get; private set; }
    public bool isLoggedIn { get; private set; }
    public bool loginFailed { get; private set; }
    public bool isGuestMode;
    public bool isGuestModeWaitForClose;

    public Dictionary<string, string> playfabTitleData = new Dictionary<string, string>();
    public GetPlayerCombinedInfoResultPayload combinedPlayerInfo = new GetPlayerCombinedInfoResultPayload();
    public MiscItemData miscItemData = new MiscItemData();
    public Dictionary<string, int> levelXPs;
    public int EventLeaderboardScore;

    /// <summary>
    /// Server time as a span since GlobalGameController.startDateTime, advanced locally between
    /// answers.
    /// </summary>
    public TimeSpan currentServerTime;
    /// <summary>
    /// Seconds until the next daily reset (midnight of server time).
    /// </summary>
    public float refreshTimer;
    /// <summary>
    /// Seconds until the next vitality point; below zero the balance is due to be fetched again.
    /// </summary>
    public float vitalityRefreshTimer;
    /// <summary>
    /// Seconds until the limited shop refreshes.
    /// </summary>
    public float limitedStoreTimer;

    private bool clockRunning;
    private List<CatalogItem> catalog = new List<CatalogItem>();
    private Dictionary<string, ReceiveStoreDataResult> storeCache = new Dictionary<string, ReceiveStoreDataResult>();

    protected PlayFabManager() { }

    private Player CurrentPlayer
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer; }
    }

    private void Update()
    {
        if (!clockRunning)
        {
            return;
        }
        float dt = Time.unscaledDeltaTime;
        currentServerTime += TimeSpan.FromSeconds(dt);
        refreshTimer = (float)(TimeSpan.FromDays(Math.Floor(currentServerTime.TotalDays) + 1) - currentServerTime).TotalSeconds;
        vitalityRefreshTimer -= dt;
        limitedStoreTimer -= dt;
        if (limitedStoreTimer < 0f && CurrentPlayer != null)
        {
            limitedStoreTimer = LimitedStoreTimeLeft();
        }
    }

    // ---- sign-in and boot data ----

    /// <summary>
    /// Signs in with the id kept in the meta info (a new one for a new player), asking for the
    /// user data, title data, inventory and currencies at once, then reads the server time and
    /// the catalog.
    /// </summary>
    public void Login(PlayerMetaInfo metaInfo)
    {
        CustomId = string.IsNullOrEmpty(metaInfo.savedID) ? Guid.NewGuid().ToString("N") : metaInfo.savedID;
        Debug.Log("[PlayFab] Logging in with id " + CustomId);
        var request = new LoginWithCustomIDRequest
        {
            CustomId = CustomId,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetUserData = true,
                GetTitleData = true,
                GetUserInventory = true,
                GetUserVirtualCurrency = true
            }
        };
        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            PlayFabId = result.PlayFabId;
            combinedPlayerInfo = result.InfoResultPayload ?? new GetPlayerCombinedInfoResultPayload();
            if (combinedPlayerInfo.UserData == null)
            {
                combinedPlayerInfo.UserData = new Dictionary<string, UserDataRecord>();
            }
            if (combinedPlayerInfo.TitleData != null)
            {
                playfabTitleData = new Dictionary<string, string>(combinedPlayerInfo.TitleData);
            }
            Debug.Log(string.Format("[PlayFab] Logged in as {0}{1}", PlayFabId, result.NewlyCreated ? " (new account)" : string.Empty));
            PlayFabClientAPI.GetTime(new GetTimeRequest(), timeResult =>
            {
                SetServerTime(timeResult.Time);
                PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest { CatalogVersion = catalogVersion }, catalogResult =>
                {
                    SetCatalog(catalogResult.Catalog);
                    isLoggedIn = true;
                }, OnLoginError);
            }, OnLoginError);
        }, OnLoginError);
    }

    private void OnLoginError(PlayFabError error)
    {
        Debug.LogError("[PlayFab] Login failed: " + error.ErrorMessage);
        loginFailed = true;
    }

    /// <summary>
    /// Offline the clock runs from the device time and the catalog is the one shipped.
    /// </summary>
    public void StartOffline()
    {
        SetServerTime(DateTime.UtcNow);
        SetCatalog(null);
    }

    private void SetServerTime(DateTime time)
    {
        currentServerTime = time - GlobalGameController.startDateTime;
        refreshTimer = (float)(TimeSpan.FromDays(Math.Floor(currentServerTime.TotalDays) + 1) - currentServerTime).TotalSeconds;
        clockRunning = true;
    }

    /// <summary>
    /// A backend without a catalog of its own is served the one shipped with the game.
    /// </summary>
    private void SetCatalog(List<CatalogItem> items)
    {
        catalog = items != null && items.Count > 0 ? items : ItemPool.LoadCatalog();
        miscItemData.energyPanelVitalityItem = getCatalogItem("vitality");
        miscItemData.energyPanelVitalityItem_Free = getCatalogItem("vitalityFree");
        miscItemData.survivalTicketItem = getCatalogItem("survivalTicket");
        Singleton<ItemPool>.Instance.Init(catalog);
    }

    /// <summary>
    /// Puts the balances and items received at sign-in into the player.
    /// </summary>
    public void ApplyVirtualCurrency()
    {
        ApplyInventory(combinedPlayerInfo.UserInventory, combinedPlayerInfo.UserVirtualCurrency, combinedPlayerInfo.UserVirtualCurrencyRechargeTimes);
    }

    private void ApplyInventory(List<ItemInstance> inventory, Dictionary<string, int> currencies, Dictionary<string, VirtualCurrencyRechargeTime> rechargeTimes)
    {
        if (currencies != null)
        {
            foreach (KeyValuePair<string, int> pair in currencies)
            {
                ItemType type = cCodeToCurrency(pair.Key);
                if (type != ItemType.none)
                {
                    CurrentPlayer.setBank(type, pair.Value);
                }
            }
        }
        if (inventory != null)
        {
            foreach (ItemInstance item in inventory)
            {
                CurrentPlayer.UpdateLocalItem(item);
            }
        }
        VirtualCurrencyRechargeTime recharge;
        if (rechargeTimes != null && rechargeTimes.TryGetValue("VT", out recharge))
        {
            vitalityRefreshTimer = recharge.SecondsToRecharge;
        }
    }

    // ---- the save as user data ----

    private static Dictionary<string, object> SaveSections(PlayerSave save)
    {
        return new Dictionary<string, object>
        {
            { "basic", save.basicData },
            { "hero", save.heroData },
            { "tutorial", save.tutorialData },
            { "map", save.mapData },
            { "skill", save.skillData },
            { "upgrades", save.upData },
            { "items", save.itemsData },
            { "zombie", save.zombieData },
            { "questBasic", save.questBasic },
            { "questProgress", save.questProgress },
        };
    }

    /// <summary>
    /// Fills the current save from the user data received at sign-in; sections the server lacks
    /// keep their defaults. False when nothing was received.
    /// </summary>
    public bool updateCurrentUserTitleData()
    {
        if (combinedPlayerInfo == null || combinedPlayerInfo.UserData == null)
        {
            Debug.LogError("[PlayFab] No user data received");
            return false;
        }
        PlayerSave save = new PlayerSave();
        foreach (KeyValuePair<string, object> section in SaveSections(save))
        {
            UserDataRecord record;
            if (combinedPlayerInfo.UserData.TryGetValue(section.Key, out record) && !string.IsNullOrEmpty(record.Value))
            {
                string json = Array.IndexOf(zippedKeys, section.Key) >= 0 ? PlayerSaveZipper.Unzip(record.Value) : record.Value;
                JsonUtility.FromJsonOverwrite(json, section.Value);
            }
        }
        CurrentPlayer.currentSave = save;
        return true;
    }

    /// <summary>
    /// Uploads every section of the current save.
    /// </summary>
    public void uploadCurrentUserTitleData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        foreach (KeyValuePair<string, object> section in SaveSections(CurrentPlayer.currentSave))
        {
            string json = JsonUtility.ToJson(section.Value);
            data.Add(section.Key, Array.IndexOf(zippedKeys, section.Key) >= 0 ? PlayerSaveZipper.Zip(json) : json);
        }
        uploadCurrentUserTitleData(data);
    }

    public void uploadCurrentUserTitleData(Dictionary<string, string> data)
    {
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(data);
    }

    /// <summary>
    /// Raised by PlayFabTitleDataManager when an upload is answered.
    /// </summary>
    public void RaiseUploadedTitleData(bool success)
    {
        if (OnUploadedTitleData != null)
        {
            OnUploadedTitleData(success);
        }
    }

    public void BackupPlayerData()
    {
        uploadCurrentUserTitleData();
    }

    /// <summary>
    /// The hero team goes up with the hero section, for the leaderboard views of friends.
    /// </summary>
    public void updatePlayerTeam()
    {
        uploadCurrentUserTitleData(new Dictionary<string, string> { { "hero", JsonUtility.ToJson(CurrentPlayer.currentSave.heroData) } });
    }

    /// <summary>
    /// Replaces every section on the server with an empty save, and each hero's xp and tier with
    /// none.
    /// </summary>
    public void ResetData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        foreach (KeyValuePair<string, object> section in SaveSections(new PlayerSave()))
        {
            string json = JsonUtility.ToJson(section.Value);
            data.Add(section.Key, Array.IndexOf(zippedKeys, section.Key) >= 0 ? PlayerSaveZipper.Zip(json) : json);
        }
        foreach (Hero hero in Singleton<HeroPool>.Instance.heros)
        {
            data[hero.ID + "_xp"] = JsonUtility.ToJson(new HeroXpTier());
        }
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data, Permission = UserDataPermission.Public },
            result => RaiseBool(OnResetData, true),
            error => { ErrorLog(error); RaiseBool(OnResetData, false); });
    }

    /// <summary>
    /// Uses up every item the server holds for the player (the local list may already be cleared)
    /// and takes every balance to zero, but for a recharging one (vitality), which refills as for a
    /// new player; OnResetInventory tells the outcome on a later frame.
    /// </summary>
    public void ResetInventory()
    {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
        {
            List<ItemInstance> owned = result.Inventory.FindAll(i => i.RemainingUses > 0);
            List<KeyValuePair<string, int>> balances = new List<KeyValuePair<string, int>>(result.VirtualCurrency).FindAll(c => c.Value > 0 && (result.VirtualCurrencyRechargeTimes == null || !result.VirtualCurrencyRechargeTimes.ContainsKey(c.Key)));
            int answered = 0;
            bool success = true;
            Action<bool> done = ok =>
            {
                success &= ok;
                if (++answered >= owned.Count + balances.Count)
                {
                    RaiseBool(OnResetInventory, success);
                }
            };
            if (owned.Count + balances.Count == 0)
            {
                done(true);
            }
            foreach (ItemInstance item in owned)
            {
                PlayFabClientAPI.ConsumeItem(new ConsumeItemRequest { ItemInstanceId = item.ItemInstanceId, ConsumeCount = item.RemainingUses.Value },
                    r => done(true), error => { ErrorLog(error); done(false); });
            }
            foreach (KeyValuePair<string, int> balance in balances)
            {
                subtractCurrencyOnly(balance.Key, balance.Value, (code, amount, ok) => done(ok));
            }
        }, error => { ErrorLog(error); RaiseBool(OnResetInventory, false); });
    }

    // ---- catalog, stores and purchases ----

    public CatalogItem getCatalogItem(string itemId)
    {
        return catalog.Find(c => c.ItemId == itemId);
    }

    public ZombieRollerz.Item FindItemFromCatalogItem(CatalogItem catalogItem)
    {
        if (catalogItem == null)
        {
            return null;
        }
        return Singleton<ItemPool>.Instance.items.Find(i => i.ItemId == catalogItem.ItemId);
    }

    public Dictionary<string, string> deserializeitemIDCustomData(string itemId)
    {
        CatalogItem item = getCatalogItem(itemId);
        return deserializeString(item == null ? null : item.CustomData);
    }

    /// <summary>
    /// A catalog item's custom data (a flat JSON object) as text by key; empty for no data.
    /// </summary>
    public static Dictionary<string, string> deserializeString(string customData)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(customData))
        {
            return result;
        }
        Dictionary<string, object> raw = PlayFab.Json.JsonWrapper.DeserializeObject<Dictionary<string, object>>(customData);
        if (raw != null)
        {
            foreach (KeyValuePair<string, object> pair in raw)
            {
                result[pair.Key] = pair.Value == null ? null : pair.Value.ToString();
            }
        }
        return result;
    }

    public ReceiveStoreDataResult getStoreCache(string storeId)
    {
        ReceiveStoreDataResult result;
        return storeId != null && storeCache.TryGetValue(storeId, out result) ? result : null;
    }

    /// <summary>
    /// Asks for each store the open scene's shops name, hidden shops included.
    /// </summary>
    public void retrieveAllStores()
    {
        List<string> storeIDs = new List<string>();
        foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            storeIDs.AddRange(Array.ConvertAll(root.GetComponentsInChildren<PlayFabShop>(true), shop => shop.StoreID));
            storeIDs.AddRange(Array.ConvertAll(root.GetComponentsInChildren<UI_BundleShop>(true), shop => shop.StoreID));
        }
        foreach (string storeId in new HashSet<string>(storeIDs))
        {
            retrieveStore(storeId);
        }
    }

    private void retrieveStore(string storeId)
    {
        PlayFabClientAPI.GetStoreItems(new GetStoreItemsRequest { StoreId = storeId, CatalogVersion = catalogVersion }, result =>
        {
            ReceiveStoreDataResult data = new ReceiveStoreDataResult { storeID = storeId, itemList = result.Store ?? new List<StoreItem>() };
            storeCache[storeId] = data;
            if (onReceivedStoreData != null)
            {
                onReceivedStoreData(data);
            }
        }, ErrorLog);
    }

    /// <summary>
    /// Buys with virtual currency; the bank pays the price and the items join the player's.
    /// </summary>
    public void purchaseItem(string itemId, string virtualCurrency, int price, string catalogName, string storeId)
    {
        displayLoadingPanel(true);
        var request = new PurchaseItemRequest { ItemId = itemId, VirtualCurrency = virtualCurrency, Price = price, CatalogVersion = catalogName, StoreId = storeId };
        PlayFabClientAPI.PurchaseItem(request, result =>
        {
            hideLoadingPanel();
            CurrentPlayer.subFromBank(cCodeToCurrency(virtualCurrency), price);
            foreach (ItemInstance item in result.Items)
            {
                CurrentPlayer.UpdateLocalItem(item);
            }
            RaisePurchase(new PurchaseItemResult { success = true, itemList = result.Items });
            RaiseAction(onSubtractLocalCurrencyCallback);
            if (IsMiscItem(itemId))
            {
                RaiseBool(onMiscPurchase, true);
            }
        }, error =>
        {
            hideLoadingPanel();
            ErrorLog(error);
            RaisePurchase(new PurchaseItemResult { success = false });
            if (IsMiscItem(itemId))
            {
                RaiseBool(onMiscPurchase, false);
            }
        });
    }

    private bool IsMiscItem(string itemId)
    {
        foreach (CatalogItem item in new[] { miscItemData.energyPanelVitalityItem, miscItemData.energyPanelVitalityItem_Free, miscItemData.survivalTicketItem })
        {
            if (item != null && item.ItemId == itemId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets a price text from the item's first price, coloured by whether the bank covers it.
    /// True when it does.
    /// </summary>
    public bool setTextPrice(TMPro.TMP_Text priceText, Image priceImage, CatalogItem item)
    {
        if (item == null || item.VirtualCurrencyPrices == null)
        {
            return false;
        }
        foreach (KeyValuePair<string, uint> price in item.VirtualCurrencyPrices)
        {
            priceText.text = price.Value.ToString();
            UI_Global_PriceColorImage colors = SingleInstance<UI_Global_PriceColorImage>.Instance;
            if (colors != null)
            {
                priceText.color = colors.getColorFromCodePrice(price.Key, (int)price.Value);
            }
            return CurrentPlayer.bank[cCodeToCurrency(price.Key)] >= price.Value;
        }
        return false;
    }

    /// <summary>
    /// A new set of limited shop items: free, or for the refresh price in gems.
    /// </summary>
    public void refreshLimitedStore(bool free)
    {
        PlayerSave.BasicData basic = CurrentPlayer.currentSave.basicData;
        if (!free)
        {
            int cost = GlobalSettings.REFRESH_LIMITED_BASE_COST + GlobalSettings.REFRESH_LIMITED_INCREMENT * (GlobalSettings.MAX_REFRESH_LIMITED_TIMES - basic.refreshLimitedStoreTimesLeft);
            basic.refreshLimitedStoreTimesLeft--;
            subtractCurrency("GM", cost, true);
        }
        basic.lastRefreshLimitedShopTimeSeconds = (int)currentServerTime.TotalSeconds;
        limitedStoreTimer = LimitedStoreTimeLeft();
        CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Clear();
        CurrentPlayer.UploadBasicData();
        retrieveAllStores();
    }

    private float LimitedStoreTimeLeft()
    {
        int last = CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds;
        return GlobalSettings.PLAYFAB_SHOP_LIMITED_PERIOD - (float)(currentServerTime.TotalSeconds - last) % GlobalSettings.PLAYFAB_SHOP_LIMITED_PERIOD;
    }

    // ---- currencies ----

    public static string ItemTypeToVirtualCurrency(ItemType type)
    {
        switch (type)
        {
            case ItemType.gold: return "GC";
            case ItemType.gems: return "GM";
            case ItemType.vitality: return "VT";
            case ItemType.survivalTicket: return "ST";
            case ItemType.weeklyTicket: return "WT";
            case ItemType.realMoney: return "RM";
            case ItemType.skillDust: return "SD";
            default: return string.Empty;
        }
    }

    public ItemType cCodeToCurrency(string code)
    {
        switch (code)
        {
            case "GC": return ItemType.gold;
            case "GM": return ItemType.gems;
            case "VT": return ItemType.vitality;
            case "ST": return ItemType.survivalTicket;
            case "WT": return ItemType.weeklyTicket;
            case "RM": return ItemType.realMoney;
            case "SD": return ItemType.skillDust;
            default: return ItemType.none;
        }
    }

    /// <summary>
    /// Fetches balances and items again; the loading panel shows while waiting if asked. Offline the
    /// bank is its own answer.
    /// </summary>
    public void getVirtualCurrency(bool showLoading)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            RaiseAction(onVirtualCurrencyReceived);
            return;
        }
        if (showLoading)
        {
            displayLoadingPanel(true);
        }
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
        {
            hideLoadingPanel();
            ApplyInventory(result.Inventory, result.VirtualCurrency, result.VirtualCurrencyRechargeTimes);
            RaiseAction(onVirtualCurrencyReceived);
        }, error => { hideLoadingPanel(); ErrorLog(error); });
    }

    public void getCurrentUserInventory(Action callback)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
        {
            ApplyInventory(result.Inventory, null, null);
            if (callback != null)
            {
                callback();
            }
        }, ErrorLog);
    }

    /// <summary>
    /// Adds to the server balance; the bank takes the new balance when it is answered. Offline the
    /// bank alone takes it at once.
    /// </summary>
    public void addCurrency(string code, int amount)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            CurrentPlayer.addToBank(cCodeToCurrency(code), amount);
            RaiseAction(onAddLocalCurrencyCallback);
            return;
        }
        PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = code, Amount = amount }, result =>
        {
            CurrentPlayer.setBank(cCodeToCurrency(code), result.Balance);
            RaiseAction(onAddLocalCurrencyCallback);
        }, ErrorLog);
    }

    /// <summary>
    /// Takes from the server balance. With local, the bank pays at once (and is refunded on an
    /// error); otherwise it pays when the server agrees. onSubtractCurrencyCallback tells the
    /// outcome.
    /// </summary>
    public void subtractCurrency(string code, int amount, bool local)
    {
        ItemType type = cCodeToCurrency(code);
        if (local)
        {
            CurrentPlayer.subFromBank(type, amount);
            RaiseAction(onSubtractLocalCurrencyCallback);
        }
        subtractCurrencyOnly(code, amount, (c, a, success) =>
        {
            if (success && !local)
            {
                CurrentPlayer.subFromBank(type, amount);
                RaiseAction(onSubtractLocalCurrencyCallback);
            }
            else if (!success && local)
            {
                CurrentPlayer.addToBank(type, amount);
                RaiseAction(onAddLocalCurrencyCallback);
            }
            if (onSubtractCurrencyCallback != null)
            {
                onSubtractCurrencyCallback(c, a, success);
            }
        });
    }

    /// <summary>
    /// The server call; on success, after the callback, the bank holds the server's new balance
    /// (whatever the callback paid from it). Offline there is no server and the callback agrees at
    /// once, the bank left to it.
    /// </summary>
    public void subtractCurrencyOnly(string code, int amount, Action<string, int, bool> callback)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            callback(code, amount, true);
            return;
        }
        PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest { VirtualCurrency = code, Amount = amount },
            result => { callback(code, amount, true); CurrentPlayer.setBank(cCodeToCurrency(code), result.Balance); },
            error => { ErrorLog(error); callback(code, amount, false); });
    }

    /// <summary>
    /// The coins and gems collected in a battle go to the server balances.
    /// </summary>
    public void finishLevel(int coins, int gems)
    {
        int answered = 0;
        bool success = true;
        Action<bool> done = ok =>
        {
            success &= ok;
            if (++answered == 2)
            {
                RaiseBool(onPlayerFinishLevelCallback, success);
            }
        };
        AddCurrencyThen("GC", coins, done);
        AddCurrencyThen("GM", gems, done);
    }

    private void AddCurrencyThen(string code, int amount, Action<bool> done)
    {
        PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = code, Amount = amount }, result =>
        {
            CurrentPlayer.setBank(cCodeToCurrency(code), result.Balance);
            done(true);
        }, error => { ErrorLog(error); done(false); });
    }

    // ---- items ----

    /// <summary>
    /// Uses (negative amount) an item the player holds, or grants more of it.
    /// </summary>
    public void ModifyItemUses(string itemInstanceId, int amount)
    {
        if (amount < 0)
        {
            ConsumeItem(itemInstanceId, -amount, null);
            return;
        }
        GrantItem(new[] { CurrentPlayer.items.Find(i => i.instanceId == itemInstanceId).id }, amount);
    }

    private void ConsumeItem(string itemInstanceId, int count, Action<bool> done)
    {
        PlayFabClientAPI.ConsumeItem(new ConsumeItemRequest { ItemInstanceId = itemInstanceId, ConsumeCount = count }, result =>
        {
            CurrentPlayer.UpdateLocalItem(result.ItemInstanceId, result.RemainingUses);
            if (OnModifiedItemUses != null)
            {
                OnModifiedItemUses(new ModifyItemUsesResult { success = true, itemInstanceId = result.ItemInstanceId, remainingUses = result.RemainingUses });
            }
            if (done != null)
            {
                done(true);
            }
        }, error =>
        {
            ErrorLog(error);
            if (done != null)
            {
                done(false);
            }
        });
    }

    public void GrantItem(string[] itemIds, int amount)
    {
        RunCloudScript("grantItems", new Dictionary<string, object> { { "ItemIds", itemIds }, { "Amount", amount } }, result => getCurrentUserInventory(null), null);
    }

    /// <summary>
    /// Uses up a leftover random hero item for a hero of a star from minStar to maxStar the player
    /// lacks: the server grants its hero item (and the inventory is read again), the player gets
    /// the hero; with none to get, maxStar times GEMREWARDFORMAXHEROPERSTAR gems.
    /// </summary>
    public void CosumeRandomHeroItem(string itemInstanceId, int minStar, int maxStar, bool showLoading)
    {
        if (showLoading)
        {
            displayLoadingPanel(true);
        }
        ConsumeItem(itemInstanceId, CurrentPlayer.items.Find(i => i.instanceId == itemInstanceId).amount, ok =>
        {
            hideLoadingPanel();
            int heroId = CurrentPlayer.GetOneUnrecruitedHeroId(minStar, maxStar);
            ZombieRollerz.Item heroItem = Singleton<ItemPool>.Instance.items.Find(i => i is ZombieRollerz.HeroItem && ((ZombieRollerz.HeroItem)i).heroID == heroId);
            if (ok && heroItem != null)
            {
                GrantItem(new[] { heroItem.ItemId }, 1);
                CurrentPlayer.AddHero(new HeroMetaData { id = heroId, ownerId = CurrentPlayer.metaInfo.savedID });
            }
            else if (ok)
            {
                // No hero left to recruit: gems instead, as the random hero reward gives.
                CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, maxStar * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROPERSTAR));
            }
        });
    }

    /// <summary>
    /// Uses the potions and uploads the hero's new xp; the answer ends the hero data transfer the
    /// panel began.
    /// </summary>
    public void HeroUseXpPotions(Hero hero, List<ItemMetaData> usedPotions, int xp, Action<bool> callback)
    {
        foreach (ItemMetaData potion in usedPotions)
        {
            if (!string.IsNullOrEmpty(potion.instanceId))
            {
                ConsumeItem(potion.instanceId, potion.amount, null);
            }
        }
        UploadHeroXpTier(hero, success =>
        {
            Singleton<CommunicationController>.Instance.FinishHeroDataTransfer();
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// Pays the coins and the soul stones, then raises the hero's tier and keeps it with its xp;
    /// too few of either, or a refusal, calls back false.
    /// </summary>
    public void HeroEvolve(Hero hero, ItemMetaData spentStones, int coins, Action<bool> callback)
    {
        if (CurrentPlayer.getFromBank(ItemType.gold) < coins || CurrentPlayer.GetItemAmountByItemId(spentStones.id) < spentStones.amount)
        {
            callback(false);
            return;
        }
        displayLoadingPanel(true);
        subtractCurrencyOnly("GC", coins, (code, amount, paid) =>
        {
            if (!paid)
            {
                hideLoadingPanel();
                callback(false);
                return;
            }
            CurrentPlayer.subFromBank(ItemType.gold, coins);
            ConsumeItem(spentStones.instanceId, spentStones.amount, consumed =>
            {
                if (!consumed)
                {
                    hideLoadingPanel();
                    callback(false);
                    return;
                }
                hero.SetTier(hero.Tier + 1);
                UploadHeroXpTier(hero, success => { hideLoadingPanel(); callback(success); });
            });
        });
    }

    /// <summary>
    /// The hero's xp and tier, as the next sign-in reads them back.
    /// </summary>
    public void UploadHeroXpTier(Hero hero, Action<bool> done)
    {
        HeroXpTier xpTier = new HeroXpTier { xp = hero.CurXP, tier = hero.Tier };
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { hero.ID + "_xp", JsonUtility.ToJson(xpTier) } }, Permission = UserDataPermission.Public },
            result => done(true), error => { ErrorLog(error); done(false); });
    }

    /// <summary>
    /// Pays the dust of the skill's next level, raises the owned level and uploads "skill"; a skill
    /// at its top level, too little dust, or a refusal, calls back false with the level kept.
    /// </summary>
    public void UpgradeSkill(string skillId, OnUpgradeSkillDust callback)
    {
        int level = CurrentPlayer.GetSkillLevel(skillId);
        int price = GetSkillValueOfNextLevel(Singleton<SkillPool>.Instance.GetSkill(skillId));
        if (price < 0 || CurrentPlayer.getFromBank(ItemType.skillDust) < price)
        {
            callback(false, skillId, level);
            return;
        }
        subtractCurrencyOnly("SD", price, (code, amount, paid) =>
        {
            if (!paid)
            {
                callback(false, skillId, level);
                return;
            }
            CurrentPlayer.subFromBank(ItemType.skillDust, price);
            CurrentPlayer.AddSkill(skillId, level + 1);
            CurrentPlayer.UploadSkillData();
            callback(true, skillId, level + 1);
        });
    }

    /// <summary>
    /// Dust for breaking a skill: its rarity's worth, times its level.
    /// </summary>
    public int GetSkillToDustAmount(SkillMetaData skill)
    {
        return RarityDust(skill.SkillRarity) * Mathf.Max(1, CurrentPlayer.GetSkillLevel(skill.ID));
    }

    /// <summary>
    /// Dust to raise a skill one level: its rarity's worth times the next level; -1 at the skill's
    /// top level.
    /// </summary>
    public int GetSkillValueOfNextLevel(SkillMetaData skill)
    {
        int level = CurrentPlayer.GetSkillLevel(skill.ID);
        if (level >= skill.MaxLevel)
        {
            return -1;
        }
        return RarityDust(skill.SkillRarity) * (Mathf.Max(0, level) + 1);
    }

    private static int RarityDust(SkillMetaData.Rarity rarity)
    {
        switch (rarity)
        {
            case SkillMetaData.Rarity.legendary: return 50;
            case SkillMetaData.Rarity.epic: return 20;
            default: return 5;
        }
    }

    // ---- battles, statistics, rewards ----

    public void LevelFinishCommunicate(BattleController.Result result, Action<ExecuteCloudScriptResult> onSuccess, Action<PlayFabError> onFail)
    {
        Player player = CurrentPlayer;
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "levelFinish",
            FunctionParameter = new Dictionary<string, object> { { "Result", result.ToString() }, { "GC", player.collectedCoins }, { "GM", player.collectedDiamonds }, { "Items", player.tempRewardInBattle } },
            GeneratePlayStreamEvent = true
        };
        PlayFabClientAPI.ExecuteCloudScript(request, onSuccess, onFail);
    }

    public void updateStatistics(List<StatisticUpdate> statistics, Action onSuccess = null, Action<PlayFabError> onFail = null)
    {
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = statistics }, result =>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        }, error =>
        {
            ErrorLog(error);
            if (onFail != null)
            {
                onFail(error);
            }
        });
    }

    /// <summary>
    /// The login reward table is title data; onRetrievedLoginRewards tells whether it came.
    /// </summary>
    public void getLoginRewards()
    {
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest { Keys = new List<string> { titleKey_loginRewards } }, result =>
        {
            string json;
            LoginRewardBundle bundle = null;
            if (result.Data != null && result.Data.TryGetValue(titleKey_loginRewards, out json))
            {
                bundle = JsonUtility.FromJson<LoginRewardBundle>(json);
            }
            if (onRetrievedLoginRewards != null)
            {
                onRetrievedLoginRewards(bundle, bundle != null);
            }
        }, error =>
        {
            ErrorLog(error);
            if (onRetrievedLoginRewards != null)
            {
                onRetrievedLoginRewards(null, false);
            }
        });
    }

    // ---- loading panel and errors ----

    public void displayLoadingPanel(bool autoFinish = true)
    {
        UI_LoadingPanel panel = Singleton<UIGlobalCanvas>.Instance.waitingPanel;
        if (panel != null)
        {
            panel.display(autoFinish);
        }
    }

    public void hideLoadingPanel()
    {
        UI_LoadingPanel panel = Singleton<UIGlobalCanvas>.Instance.waitingPanel;
        if (panel != null)
        {
            panel.hide();
        }
    }

    /// <summary>
    /// The text for an error code: "error_" plus the code from the text table, else the internet
    /// error text with the code.
    /// </summary>
    public string GetTranslatedErrorCodeMsg(PlayFabErrorCode code)
    {
        string text;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("error_" + code, out text))
        {
            return text;
        }
        return Singleton<TextDatabase>.Instance.uielementData.error_internet + " (" + code + ")";
    }

    public void ExceptionHandler(Exception ex)
    {
        Debug.LogError("[PlayFab] " + ex);
        hideLoadingPanel();
    }

    private void ErrorLog(PlayFabError error)
    {
        Debug.LogError(string.Format("[PlayFab] {0}: {1}", error.Error, error.ErrorMessage));
    }

    private void RunCloudScript(string functionName, object parameter, Action<ExecuteCloudScriptResult> onSuccess, Action<PlayFabError> onFail)
    {
        var request = new ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = parameter, GeneratePlayStreamEvent = true };
        PlayFabClientAPI.ExecuteCloudScript(request, onSuccess, error =>
        {
            ErrorLog(error);
            if (onFail != null)
            {
                onFail(error);
            }
        });
    }

    private static void RaiseAction(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    private static void RaiseBool(Action<bool> action, bool value)
    {
        if (action != null)
        {
            action(value);
        }
    }

    private static void RaisePurchase(PurchaseItemResult result)
    {
        if (onPurchaseItem != null)
        {
            onPurchaseItem(result);
        }
    }
}

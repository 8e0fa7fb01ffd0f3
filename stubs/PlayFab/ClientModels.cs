// Stand-in for the PlayFab client SDK's request, result and data classes (namespace PlayFab.ClientModels), as the game's code fills and reads them.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class CatalogItem
    {
        public string ItemId;
        public string DisplayName;
        public string Description;
        public string CustomData;
        public string ItemImageUrl;
        public CatalogItemBundleInfo Bundle;
        public List<string> Tags;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class CatalogItemBundleInfo
    {
        public List<string> BundledItems;
        public Dictionary<string, uint> BundledVirtualCurrencies;
        public List<string> BundledResultTables;
    }

    /// <summary>A store's entry; its prices, where set, replace the catalog's.</summary>
    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    [Serializable]
    public class ItemInstance
    {
        /// <summary>
        /// The SDK's ItemInstance has many more fields, such as custom data and display name; only
        /// these four exist here.
        /// </summary>
        public string ItemId;
        public string ItemInstanceId;
        public int? RemainingUses;
        public DateTime? Expiration;
    }

    public class VirtualCurrencyRechargeTime
    {
        public int SecondsToRecharge;
    }

    public enum UserDataPermission { Private, Public }

    public class UserDataRecord
    {
        public string Value;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserData;
        public bool GetTitleData;
        public bool GetUserInventory;
        public bool GetUserVirtualCurrency;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, string> TitleData;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> UserVirtualCurrencyRechargeTimes;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginResult
    {
        /// <summary>
        /// The SDK's LoginResult also carries a session ticket and more; only these three fields
        /// exist here.
        /// </summary>
        public string PlayFabId;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetTimeRequest { }

    public class GetTimeResult
    {
        public DateTime Time;
    }

    public class GetTitleDataRequest
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class GetStoreItemsRequest
    {
        public string StoreId;
        public string CatalogVersion;
    }

    public class GetStoreItemsResult
    {
        public List<StoreItem> Store;
    }

    public class PurchaseItemRequest
    {
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
        public string CatalogVersion;
        public string StoreId;
    }

    public class PurchaseItemResult
    {
        public List<ItemInstance> Items;
    }

    public class GetUserInventoryRequest { }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes;
    }

    public class AddUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class SubtractUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class ModifyUserVirtualCurrencyResult
    {
        public int Balance;
    }

    public class ConsumeItemRequest
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class ConsumeItemResult
    {
        public string ItemInstanceId;
        public int RemainingUses;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
        public uint DataVersion;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult { }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    /// <summary>
    /// The SDK's error also gives a message and a stack trace; this stub keeps only the error name.
    /// </summary>
    public class ScriptExecutionError
    {
        public string Error;
    }

    public class ExecuteCloudScriptResult
    {
        public object FunctionResult;
        public ScriptExecutionError Error;
    }
}

// Stand-in for the PlayFab client SDK's calls (namespace PlayFab): each call is answered from PlayFabLocalServer through its result or error callback on a later frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using S = PlayFab.PlayFabLocalServer;

namespace PlayFab
{
    /// <summary>
    /// Answers each client call from the in-memory PlayFabLocalServer instead of the PlayFab web
    /// service. The call runs at once on the local data, and its result, or the error of a refusal,
    /// reaches the callback on a later frame through the server's pump, so nothing goes over the
    /// network.
    /// </summary>
    public static class PlayFabClientAPI
    {
        /// <summary>Any id signs in, to its account's own data; an id not seen before gets a new account.</summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // An unseen custom id always gets a new account here, whatever the request asks. The
            // PlayFab service creates one only when the login asks it to (CreateAccount) and
            // otherwise answers AccountNotFound.
            S.Answer(resultCallback, errorCallback, () =>
            {
                string playFabId;
                bool created = !S.Accounts.TryGetValue(request.CustomId, out playFabId);
                if (created)
                {
                    playFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                    S.Accounts.Add(request.CustomId, playFabId);
                }
                S.SignIn(playFabId);
                GetPlayerCombinedInfoRequestParams ask = request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams();
                return new LoginResult
                {
                    PlayFabId = playFabId,
                    NewlyCreated = created,
                    InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                    {
                        UserData = ask.GetUserData ? S.UserData : null,
                        TitleData = ask.GetTitleData ? S.TitleData : null,
                        UserInventory = ask.GetUserInventory ? S.Inventory : null,
                        UserVirtualCurrency = ask.GetUserVirtualCurrency ? S.VirtualCurrency : null,
                        UserVirtualCurrencyRechargeTimes = ask.GetUserVirtualCurrency ? S.Recharge() : null
                    }
                };
            });
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The time is this machine's clock, not the service's.
            S.Answer(resultCallback, errorCallback, () => new GetTimeResult { Time = DateTime.UtcNow });
        }

        /// <summary>The asked keys, or all title data when no keys are given.</summary>
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () =>
            {
                var data = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in S.TitleData)
                {
                    if (request.Keys == null || request.Keys.Contains(pair.Key))
                    {
                        data.Add(pair.Key, pair.Value);
                    }
                }
                return new GetTitleDataResult { Data = data };
            });
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () => new GetCatalogItemsResult { Catalog = S.Catalog });
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () => new GetStoreItemsResult { Store = S.Store(request.StoreId) });
        }

        /// <summary>
        /// Pays the price (the store's, else the catalog's) in the virtual currency and grants the item, with a bundle's
        /// items and currencies (no drop tables are held here, so a bundle's result tables grant nothing).
        /// </summary>
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () =>
            {
                CatalogItem item = S.Catalog.Find(c => c.ItemId == request.ItemId);
                StoreItem storeItem = request.StoreId == null ? null : S.Store(request.StoreId).Find(s => s.ItemId == request.ItemId);
                if (item == null || (request.StoreId != null && storeItem == null))
                {
                    throw new S.Refusal(PlayFabErrorCode.ItemNotFound, "Item " + request.ItemId + " is not for sale here");
                }
                uint price;
                Dictionary<string, uint> prices = storeItem != null && storeItem.VirtualCurrencyPrices != null ? storeItem.VirtualCurrencyPrices : item.VirtualCurrencyPrices;
                if (prices == null || !prices.TryGetValue(request.VirtualCurrency, out price) || price != request.Price)
                {
                    throw new S.Refusal(PlayFabErrorCode.WrongPrice, "Item " + request.ItemId + " does not cost " + request.Price + " " + request.VirtualCurrency);
                }
                S.Pay(request.VirtualCurrency, (int)price);
                var granted = new List<ItemInstance> { S.Grant(item.ItemId) };
                if (item.Bundle != null)
                {
                    foreach (string bundled in item.Bundle.BundledItems ?? new List<string>())
                    {
                        granted.Add(S.Grant(bundled));
                    }
                    foreach (KeyValuePair<string, uint> currency in item.Bundle.BundledVirtualCurrencies ?? new Dictionary<string, uint>())
                    {
                        S.Pay(currency.Key, -(int)currency.Value);
                    }
                }
                return new PurchaseItemResult { Items = granted };
            });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () => new GetUserInventoryResult { Inventory = S.Inventory, VirtualCurrency = S.VirtualCurrency, VirtualCurrencyRechargeTimes = S.Recharge() });
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () => new ModifyUserVirtualCurrencyResult { Balance = S.Pay(request.VirtualCurrency, -request.Amount) });
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () => new ModifyUserVirtualCurrencyResult { Balance = S.Pay(request.VirtualCurrency, request.Amount) });
        }

        /// <summary>Takes uses from an item; an item with none left leaves the inventory.</summary>
        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () =>
            {
                ItemInstance item = S.Consume(S.Inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId), request.ConsumeCount, "instance " + request.ItemInstanceId);
                return new ConsumeItemResult { ItemInstanceId = item.ItemInstanceId, RemainingUses = item.RemainingUses.Value };
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () =>
            {
                foreach (KeyValuePair<string, string> pair in request.Data)
                {
                    S.UserData[pair.Key] = new UserDataRecord { Value = pair.Value };
                }
                // DataVersion is one counter for the whole run, bumped by every account's update,
                // where the service keeps one for each player.
                return new UpdateUserDataResult { DataVersion = ++S.DataVersion };
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            S.Answer(resultCallback, errorCallback, () =>
            {
                foreach (StatisticUpdate update in request.Statistics)
                {
                    // Each statistic simply takes the value sent; no statistic definition,
                    // aggregation or version is applied here.
                    S.Statistics[update.StatisticName] = update.Value;
                }
                return new UpdatePlayerStatisticsResult();
            });
        }

        /// <summary>Runs the game's server function of that name; an unknown name is refused.</summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            S.Answer<ExecuteCloudScriptResult>(result =>
            {
                // the SDK hands the result over as its plain JSON objects and lists
                result.FunctionResult = PlayFabSimpleJson.Plain(result.FunctionResult as JToken);
                resultCallback(result);
            }, errorCallback, () =>
            {
                Func<JToken, object> function;
                // The functions are the C# delegates registered in CloudScript.Functions, not
                // scripts published to the title.
                if (!CloudScript.Functions.TryGetValue(request.FunctionName, out function))
                {
                    throw new S.Refusal(PlayFabErrorCode.CloudScriptNotFound, "No cloud script " + request.FunctionName);
                }
                string text = request.FunctionParameter as string;
                JToken parameter = text != null ? JToken.Parse(text) : JToken.FromObject(request.FunctionParameter ?? new object());
                return new ExecuteCloudScriptResult { FunctionResult = function(parameter) };
            });
        }
    }
}

// Stand-in for the game's PlayFab server and sign-in service: what one run holds in memory (accounts, title data, catalog, stores, each account's data, inventory, currencies, statistics; the title's part read from the game's data files) and the frame pump that delivers its replies.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// The host (example program, tests) may seed these before the game calls. UserData, Inventory, VirtualCurrency and
    /// Statistics are the signed-in account's (before the first sign-in of a run, the next signed-in account's).
    /// </summary>
    public static class PlayFabLocalServer
    {
        public static Dictionary<string, string> TitleData;
        public static List<CatalogItem> Catalog;
        public static Dictionary<string, List<StoreItem>> Stores;
        public static Dictionary<string, UserDataRecord> UserData;
        public static List<ItemInstance> Inventory;
        public static Dictionary<string, int> VirtualCurrency;
        public static Dictionary<string, int> Statistics;
        /// <summary>PlayFabId by custom id.</summary>
        public static Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public static uint DataVersion;

        /// <summary>The player-held data of each account signed in before, by PlayFabId.</summary>
        private static readonly Dictionary<string, Held> held = new Dictionary<string, Held>();
        private static string signedIn;

        private static Pump pump;
        /// <summary>When the vitality point being recharged began; none while vitality is full.</summary>
        private static DateTime? rechargeStart;

        static PlayFabLocalServer()
        {
            Reset();
        }

        /// <summary>
        /// The server as a run starts: the title's data, catalog and stores from the game's data files, no player data.
        /// </summary>
        public static void Reset()
        {
            TitleData = new Dictionary<string, string>
            {
                { "GlobalSetting", Shipped("Data/Global/GlobalSettings.json") },
                { "Activities", Shipped("Data/Activities/ActivityDatabase.json") },
                { "LoginRewards", Shipped("Data/Global/LoginRewards.json") }
            };
            Catalog = JsonConvert.DeserializeObject<List<CatalogItem>>(Shipped("Data/Catalog/Catalog.json"));
            Stores = JsonConvert.DeserializeObject<Dictionary<string, List<StoreItem>>>(Shipped("Data/Catalog/Stores.json"));
            UserData = new Dictionary<string, UserDataRecord>();
            Inventory = new List<ItemInstance>();
            VirtualCurrency = new Dictionary<string, int>();
            Statistics = new Dictionary<string, int>();
            rechargeStart = null;
            held.Clear();
            signedIn = null;
        }

        /// <summary>The account's own data becomes the signed-in one: kept from its last sign-in, none for an account new to the run.</summary>
        internal static void SignIn(string playFabId)
        {
            if (signedIn != null && signedIn != playFabId)
            {
                held[signedIn] = new Held { UserData = UserData, Inventory = Inventory, VirtualCurrency = VirtualCurrency, Statistics = Statistics, RechargeStart = rechargeStart };
                Held data;
                if (!held.TryGetValue(playFabId, out data))
                {
                    data = new Held();
                }
                UserData = data.UserData;
                Inventory = data.Inventory;
                VirtualCurrency = data.VirtualCurrency;
                Statistics = data.Statistics;
                rechargeStart = data.RechargeStart;
            }
            signedIn = playFabId;
        }

        /// <summary>An account's own user data (none for an account not signed in this run).</summary>
        internal static Dictionary<string, UserDataRecord> UserDataOf(string playFabId)
        {
            Held data;
            return playFabId == signedIn ? UserData : held.TryGetValue(playFabId, out data) ? data.UserData : new Dictionary<string, UserDataRecord>();
        }

        private static string Shipped(string path)
        {
            return File.ReadAllText(Path.Combine(Application.dataPath, "Resources", path));
        }

        /// <summary>
        /// Runs the call now and sends a copy of its result (as if it came over the network), or the PlayFabError of a
        /// Refusal, on a later frame.
        /// </summary>
        internal static void Answer<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, Func<T> call)
        {
            Action reply;
            try
            {
                T result = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(call()));
                reply = () => resultCallback(result);
            }
            catch (Refusal refusal)
            {
                var error = new PlayFabError { Error = refusal.Code, ErrorMessage = refusal.Message };
                reply = () => errorCallback?.Invoke(error);
            }
            if (pump == null)
            {
                pump = new GameObject("PlayFab replies").AddComponent<Pump>();
                UnityEngine.Object.DontDestroyOnLoad(pump.gameObject);
            }
            pump.Replies.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
        }

        internal static List<StoreItem> Store(string storeId)
        {
            List<StoreItem> store;
            if (storeId == null || !Stores.TryGetValue(storeId, out store))
            {
                throw new Refusal(PlayFabErrorCode.StoreNotFound, "No store " + storeId);
            }
            return store;
        }

        /// <summary>Takes the amount (a negative one adds) from the balance and gives the new balance.</summary>
        internal static int Pay(string currency, int amount)
        {
            if (currency == "VT")
            {
                Recharge();
            }
            int balance;
            VirtualCurrency.TryGetValue(currency, out balance);
            if (balance < amount)
            {
                throw new Refusal(PlayFabErrorCode.InsufficientFunds, "Balance of " + currency + " is " + balance + ", below " + amount);
            }
            VirtualCurrency[currency] = balance - amount;
            if (currency == "VT")
            {
                Recharge();
            }
            return VirtualCurrency[currency];
        }

        /// <summary>
        /// Vitality (VT) gains a point each period up to its max, as the title data "GlobalSetting" sets them
        /// (VITALITYRECHARGESPERDAY, MAX_VITALITY); a player with no vitality yet starts full. Gives the seconds to the
        /// next point (a whole period while full), or null without the settings.
        /// </summary>
        internal static Dictionary<string, VirtualCurrencyRechargeTime> Recharge()
        {
            string json;
            if (!TitleData.TryGetValue("GlobalSetting", out json))
            {
                return null;
            }
            JObject settings = JObject.Parse(json);
            int max = (int)settings["MAX_VITALITY"];
            double period = 86400.0 / (int)settings["VITALITYRECHARGESPERDAY"];
            DateTime now = DateTime.UtcNow;
            int vitality;
            if (!VirtualCurrency.TryGetValue("VT", out vitality))
            {
                vitality = max;
            }
            if (vitality < max && rechargeStart.HasValue)
            {
                int points = (int)((now - rechargeStart.Value).TotalSeconds / period);
                vitality = Math.Min(max, vitality + points);
                rechargeStart = rechargeStart.Value.AddSeconds(points * period);
            }
            VirtualCurrency["VT"] = vitality;
            rechargeStart = vitality >= max ? null : rechargeStart ?? now;
            double left = rechargeStart.HasValue ? period - (now - rechargeStart.Value).TotalSeconds : period;
            return new Dictionary<string, VirtualCurrencyRechargeTime> { { "VT", new VirtualCurrencyRechargeTime { SecondsToRecharge = (int)Math.Ceiling(left) } } };
        }

        /// <summary>More uses of the item (one unless told): on the instance already held, else on a new one.</summary>
        internal static ItemInstance Grant(string itemId, int uses = 1)
        {
            ItemInstance item = Inventory.Find(i => i.ItemId == itemId);
            if (item == null)
            {
                item = new ItemInstance { ItemId = itemId, ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), RemainingUses = 0 };
                Inventory.Add(item);
            }
            item.RemainingUses = (item.RemainingUses ?? 0) + uses;
            return item;
        }

        /// <summary>Takes uses from an item (named in the refusal); an item with none left leaves the inventory.</summary>
        internal static ItemInstance Consume(ItemInstance item, int count, string name)
        {
            if (item == null || (item.RemainingUses ?? 0) < count)
            {
                throw new Refusal(PlayFabErrorCode.NoRemainingUses, "Item " + name + " has not " + count + " uses left");
            }
            item.RemainingUses -= count;
            if (item.RemainingUses == 0)
            {
                Inventory.Remove(item);
            }
            return item;
        }

        private class Held
        {
            public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public DateTime? RechargeStart;
        }

        internal class Refusal : Exception
        {
            public readonly PlayFabErrorCode Code;

            public Refusal(PlayFabErrorCode code, string message) : base(message)
            {
                Code = code;
            }
        }

        /// <summary>Delivers each reply on the first frame after the one it was asked in.</summary>
        private class Pump : MonoBehaviour
        {
            public readonly List<KeyValuePair<int, Action>> Replies = new List<KeyValuePair<int, Action>>();

            private void Update()
            {
                List<KeyValuePair<int, Action>> due = Replies.FindAll(r => r.Key < Time.frameCount);
                Replies.RemoveAll(r => r.Key < Time.frameCount);
                foreach (KeyValuePair<int, Action> reply in due)
                {
                    // A callback that throws is logged, as the engine does, and the other replies still arrive.
                    try
                    {
                        reply.Value();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}

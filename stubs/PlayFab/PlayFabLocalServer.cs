// Stand-in for the game's PlayFab server and sign-in service: what one run holds in memory (accounts, title data, catalog, stores, the player's data, inventory, currencies, statistics) and the frame pump that delivers its replies.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>The host (example program, tests) may seed these before the game calls.</summary>
    public static class PlayFabLocalServer
    {
        public static Dictionary<string, string> TitleData = new Dictionary<string, string>();
        public static List<CatalogItem> Catalog = new List<CatalogItem>();
        public static Dictionary<string, List<StoreItem>> Stores = new Dictionary<string, List<StoreItem>>();
        public static Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
        public static List<ItemInstance> Inventory = new List<ItemInstance>();
        public static Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        public static Dictionary<string, int> Statistics = new Dictionary<string, int>();
        /// <summary>PlayFabId by custom id.</summary>
        public static Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public static uint DataVersion;

        private static Pump pump;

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
            int balance;
            VirtualCurrency.TryGetValue(currency, out balance);
            if (balance < amount)
            {
                throw new Refusal(PlayFabErrorCode.InsufficientFunds, "Balance of " + currency + " is " + balance + ", below " + amount);
            }
            return VirtualCurrency[currency] = balance - amount;
        }

        /// <summary>One more use of the item: on the instance already held, else on a new one.</summary>
        internal static ItemInstance Grant(string itemId)
        {
            ItemInstance item = Inventory.Find(i => i.ItemId == itemId);
            if (item == null)
            {
                item = new ItemInstance { ItemId = itemId, ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), RemainingUses = 0 };
                Inventory.Add(item);
            }
            item.RemainingUses = (item.RemainingUses ?? 0) + 1;
            return item;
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

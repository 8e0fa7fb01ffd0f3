// Stand-in for the game's server functions (cloud script): each answers in the shape its caller reads, computed from the request and what PlayFabLocalServer holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using S = PlayFab.PlayFabLocalServer;

namespace PlayFab
{
    internal static class CloudScript
    {
        /// <summary>A skill's top level, as the game's skills hold it.</summary>
        private const int SkillMaxLevel = 5;

        private static readonly Random random = new Random();

        /// <summary>Each function by name: from its parameter to its result.</summary>
        internal static readonly Dictionary<string, Func<JToken, object>> Functions = new Dictionary<string, Func<JToken, object>>
        {
            { "levelFinish", LevelFinish },
            { "OpenGatcha", OpenGatcha },
            { "OpenTenGachas", OpenTenGachas },
            { "purchaseVitality", PurchaseVitality },
            { "claimEventSafe", ClaimEventSafe },
            { "getTitleInfo", GetTitleInfo },
            { "grantItems", GrantItems }
        };

        /// <summary>
        /// The coins and gems the battle reports join the balances, and on a win the items picked up (Items: item id to count)
        /// the inventory; answers the new totals and the inventory.
        /// </summary>
        private static object LevelFinish(JToken parameter)
        {
            if ((string)parameter["Result"] == "win")
            {
                foreach (JProperty item in ((JObject)parameter["Items"]).Properties())
                {
                    S.Grant(item.Name, (int)item.Value);
                }
            }
            return new { code = 0, GC = S.Pay("GC", -(int)parameter["GC"]), GM = S.Pay("GM", -(int)parameter["GM"]), inventory = S.Inventory };
        }

        /// <summary>One draw of a ball: a skill (skillInfo) or a hero item (itemsInfo, its id as skillInfo's with level 0).</summary>
        private static object OpenGatcha(JToken parameter)
        {
            string drawn = Draw(PayForDraws(parameter, 1));
            bool hero = S.Catalog.Exists(c => c.ItemId == drawn);
            var itemsInfo = new List<object>();
            if (hero)
            {
                ItemInstance item = S.Grant(drawn);
                itemsInfo.Add(new { id = drawn, instanceId = item.ItemInstanceId, amount = 1 });
            }
            return new { code = 0, GC = Balance("GC"), GM = Balance("GM"), itemsInfo, skillInfo = new { id = drawn, level = hero ? 0 : RaiseSkill(drawn) } };
        }

        /// <summary>Ten draws of a ball that holds skills only, for one payment of ten prices or one ticket.</summary>
        private static object OpenTenGachas(JToken parameter)
        {
            string[] draws = PayForDraws(parameter, 10);
            var gachas = new List<object>();
            for (int i = 0; i < 10; i++)
            {
                string skillId = Draw(draws);
                gachas.Add(new { skillInfo = new { id = skillId, level = RaiseSkill(skillId) } });
            }
            return new { code = 0, GC = Balance("GC"), GM = Balance("GM"), gachas };
        }

        /// <summary>
        /// Pays for draws of the ball "gacha_" + gatchaBall: its catalog price for each ("normal"), or one of its tickets ("free");
        /// gives what the ball draws from (its custom data "draws": skill ids and hero item ids).
        /// </summary>
        private static string[] PayForDraws(JToken parameter, int count)
        {
            string ball = "gacha_" + (string)parameter["gatchaBall"];
            CatalogItem item = S.Catalog.Find(c => c.ItemId == ball);
            if (item == null)
            {
                throw new S.Refusal(PlayFabErrorCode.ItemNotFound, "No gacha ball " + ball);
            }
            if ((string)parameter["currencyType"] == "free")
            {
                S.Consume(S.Inventory.Find(i => i.ItemId == ball), 1, ball);
            }
            else
            {
                KeyValuePair<string, uint> price = item.VirtualCurrencyPrices.First();
                S.Pay(price.Key, (int)price.Value * count);
            }
            return ((string)JObject.Parse(item.CustomData)["draws"]).Split(',');
        }

        private static string Draw(string[] draws)
        {
            return draws[random.Next(draws.Length)];
        }

        /// <summary>A drawn skill comes one level above the one in the player's "skill" data (1 if not owned) and is kept there.</summary>
        private static int RaiseSkill(string skillId)
        {
            UserDataRecord record;
            JObject skillData = S.UserData.TryGetValue("skill", out record) && !string.IsNullOrEmpty(record.Value) ? JObject.Parse(record.Value) : new JObject();
            JArray owned = skillData["ownedSkills"] as JArray;
            if (owned == null)
            {
                skillData["ownedSkills"] = owned = new JArray();
            }
            JToken skill = owned.FirstOrDefault(s => (string)s["id"] == skillId);
            if (skill == null)
            {
                skill = new JObject { { "id", skillId }, { "level", 0 } };
                owned.Add(skill);
            }
            skill["level"] = Math.Min((int)skill["level"] + 1, SkillMaxLevel);
            S.UserData["skill"] = new UserDataRecord { Value = skillData.ToString(Formatting.None) };
            return (int)skill["level"];
        }

        private static int Balance(string currency)
        {
            int balance;
            S.VirtualCurrency.TryGetValue(currency, out balance);
            return balance;
        }

        /// <summary>
        /// Takes the price in gems and adds the vitality the catalog's vitality item gives (its custom data "Amount"), up to
        /// MAX_VITALITY of the title data "GlobalSetting".
        /// </summary>
        private static object PurchaseVitality(JToken parameter)
        {
            S.Pay("GM", (int)parameter["price"]);
            CatalogItem vitality = S.Catalog.Find(c => c.ItemId == "vitality");
            int max = (int)JObject.Parse(S.TitleData["GlobalSetting"])["MAX_VITALITY"];
            S.Pay("VT", -Math.Min((int)JObject.Parse(vitality.CustomData)["Amount"], max - S.Pay("VT", 0)));
            return new { code = 0 };
        }

        /// <summary>
        /// An event tier's reward: the currencies (p1 codes, p2 amounts) and items (p3 ids, p4 amounts) join the player's, and
        /// the player's quest data (p5) is kept.
        /// </summary>
        private static object ClaimEventSafe(JToken parameter)
        {
            for (int i = 0; i < parameter["p1"].Count(); i++)
            {
                S.Pay((string)parameter["p1"][i], -(int)parameter["p2"][i]);
            }
            for (int i = 0; i < parameter["p3"].Count(); i++)
            {
                S.Grant((string)parameter["p3"][i], (int)parameter["p4"][i]);
            }
            S.UserData["questBasic"] = new UserDataRecord { Value = (string)parameter["p5"] };
            return new { code = 0 };
        }

        /// <summary>A player's profile: their title info, then their own "hero", "basic" and "signature" data records.</summary>
        private static object GetTitleInfo(JToken parameter)
        {
            string playFabId = (string)parameter["PlayFabId"];
            if (!S.Accounts.ContainsValue(playFabId))
            {
                throw new S.Refusal(PlayFabErrorCode.AccountNotFound, "No player " + playFabId);
            }
            Dictionary<string, UserDataRecord> data = S.UserDataOf(playFabId);
            return new object[] { new { PlayFabId = playFabId }, Record(data, "hero"), Record(data, "basic"), Record(data, "signature") };
        }

        private static UserDataRecord Record(Dictionary<string, UserDataRecord> data, string key)
        {
            UserDataRecord record;
            return data.TryGetValue(key, out record) ? record : new UserDataRecord();
        }

        /// <summary>Grants each item (ItemIds) the number of uses asked (Amount).</summary>
        private static object GrantItems(JToken parameter)
        {
            foreach (JToken itemId in parameter["ItemIds"])
            {
                S.Grant((string)itemId, (int)parameter["Amount"]);
            }
            return new { code = 0 };
        }
    }
}

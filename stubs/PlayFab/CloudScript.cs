// Stand-in for the game's server functions (cloud script): each answers in the shape its caller reads, computed from the request and what PlayFabLocalServer holds.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using S = PlayFab.PlayFabLocalServer;

namespace PlayFab
{
    internal static class CloudScript
    {
        /// <summary>Each function by name: from its parameter to its result.</summary>
        internal static readonly Dictionary<string, Func<JToken, object>> Functions = new Dictionary<string, Func<JToken, object>>
        {
            { "levelFinish", LevelFinish }
        };

        /// <summary>The coins and gems the battle reports join the balances; answers the new totals and the inventory.</summary>
        private static object LevelFinish(JToken parameter)
        {
            return new { code = 0, GC = S.Pay("GC", -(int)parameter["GC"]), GM = S.Pay("GM", -(int)parameter["GM"]), inventory = S.Inventory };
        }
    }
}

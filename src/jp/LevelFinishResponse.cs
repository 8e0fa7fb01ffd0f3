using PlayFab.ClientModels;

namespace jp.valtalin.minihero
{
    /// <summary>
    /// The server's answer to a finished level: code 0 success, 1 internet error; the player's
    /// items and gold (GC) and gem (GM) balances after it.
    /// </summary>
    [System.Serializable]
    public class LevelFinishResponse
    {
        public int code;
        public ItemInstance[] inventory;
        public int GC;
        public int GM;
    }
}

using System.Collections.Generic;

/// <summary>
/// The server's answer to ten draws at once: the bank after paying and what each draw gave.
/// </summary>
[System.Serializable]
public class GatchaResult10
{
    public int code;
    public int GC;
    public int GM;
    public string msg;
    public List<SingleGachaInfo> gachas = new List<SingleGachaInfo>();

    [System.Serializable]
    public class SingleGachaInfo
    {
        public GatchaResult.SkillInfo skillInfo;
        public ItemsInfo itemsInfo = new ItemsInfo();
    }

    /// <summary>
    /// Item ids and their amounts, in parallel lists.
    /// </summary>
    [System.Serializable]
    public class ItemsInfo
    {
        public List<string> items = new List<string>();
        public List<int> amounts = new List<int>();
    }
}

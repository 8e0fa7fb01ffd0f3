/// <summary>
/// One slot of the limited-time shop: the catalog item it offers.
/// </summary>
[System.Serializable]
public class LimitedStoreItemMeta
{
    public string itemId;
}

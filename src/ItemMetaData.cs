/// <summary>
/// One stack of an item in the player's inventory: the catalog item id, the backend instance id
/// and the remaining amount.
/// </summary>
[System.Serializable]
public class ItemMetaData
{
    public string id;
    public string instanceId;
    public int amount;
    public System.DateTime? expiration;

    public ItemMetaData()
    {
    }

    public ItemMetaData(string _id, string _instanceId, int _amount)
    {
        id = _id;
        instanceId = _instanceId;
        amount = _amount;
    }

    public ItemMetaData(string _id, string _instanceId, int _amount, System.DateTime? _expiration) : this(_id, _instanceId, _amount)
    {
        expiration = _expiration;
    }
}

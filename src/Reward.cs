/// <summary>
/// One reward: a type, an amount and two type-specific parameters (hero id for soul stones,
/// powerup genre and level for powerup stones, potion grade for xp potions).
/// </summary>
[System.Serializable]
public class Reward
{
    public ItemType myRewardType = ItemType.unset;
    public int amount;
    public string param_1 = string.Empty;
    public string param_2 = string.Empty;
    /// <summary>
    /// Granted for sure from a list of random elite rewards.
    /// </summary>
    public bool mustDrop;

    public Reward()
    {
    }

    public Reward(ItemType type, int _amount)
    {
        myRewardType = type;
        amount = _amount;
    }

    public Reward(ItemType type, int _amount, string _param_1, string _param_2)
    {
        myRewardType = type;
        amount = _amount;
        param_1 = _param_1;
        param_2 = _param_2;
    }

    /// <summary>
    /// A new empty reward on each call, so no caller can change a shared one.
    /// </summary>
    public static Reward None
    {
        get { return new Reward(ItemType.NONE, 0); }
    }

    /// <summary>
    /// Types kept in the player's bank rather than as inventory items.
    /// </summary>
    public bool isCurrency
    {
        get
        {
            switch (myRewardType)
            {
                case ItemType.gold:
                case ItemType.gems:
                case ItemType.vitality:
                case ItemType.survivalTicket:
                case ItemType.weeklyTicket:
                case ItemType.dailyScore:
                case ItemType.questScore:
                case ItemType.realMoney:
                case ItemType.skillDust:
                    return true;
            }
            return false;
        }
    }

    public bool IsRewardMustDrop()
    {
        return mustDrop;
    }
}

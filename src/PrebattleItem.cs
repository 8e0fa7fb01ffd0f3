using ZombieRollerz;

/// <summary>
/// A booster bought on the prebattle panel for the next battle. The panel selects it; entering the
/// battle purchases the selected ones, and the booster then runs: most at the start of the battle,
/// the revive when a hero falls. reset makes it available to buy again.
/// </summary>
[System.Serializable]
public abstract class PrebattleItem : IConsumable
{
    public ItemType currency = ItemType.gems;
    public int price;
    public bool isSelected;
    protected bool isPurchased;

    public ItemType Currency
    {
        get { return currency; }
        set { currency = value; }
    }

    public int Price
    {
        get { return price; }
        set { price = value; }
    }

    public bool IsAffordable
    {
        get { return price <= Singleton<GlobalGameController>.Instance.CurrentPlayer.getFromBank(currency); }
    }

    /// <summary>
    /// Shown on the prebattle panel only once unlocked.
    /// </summary>
    public virtual bool isUnlocked
    {
        get { return true; }
    }

    /// <summary>
    /// Bought for this battle and not used up yet.
    /// </summary>
    public bool IsAvailable
    {
        get { return isPurchased; }
    }

    /// <summary>
    /// Marks it bought; the booster runs when the battle begins.
    /// </summary>
    public virtual void purchase()
    {
        isPurchased = true;
        isSelected = false;
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    private void BattleController_OnBattleBegan()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        if (isPurchased)
        {
            runBooster();
        }
    }

    public abstract void runBooster();

    public virtual void reset()
    {
        isPurchased = false;
        isSelected = false;
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    protected static Player CurrentPlayer
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer; }
    }
}

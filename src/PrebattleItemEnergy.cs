/// <summary>
/// Starts the battle with full energy.
/// </summary>
[System.Serializable]
public class PrebattleItemEnergy : PrebattleItem
{
    /// <summary>
    /// Price only; the currency is left at the base default.
    /// </summary>
    public PrebattleItemEnergy()
    {
        price = 10;
    }

    public override bool isUnlocked
    {
        // The item's unlocked state comes straight from this tutorial save flag.
        get { return CurrentPlayer.currentSave.tutorialData.unlockPbEnergy; }
    }

    public override void runBooster()
    {
        // Adds the maximum energy as an amount, whatever the player already holds.
        CurrentPlayer.AddEnergy(CurrentPlayer.energyInventory.MaxEnergy);
    }
}

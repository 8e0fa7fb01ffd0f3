/// <summary>
/// Revives every hero of the deck in full once, when a hero falls.
/// </summary>
[System.Serializable]
public class PrebattleItemRevive : PrebattleItem
{
    public PrebattleItemRevive()
    {
        price = 20;
    }

    public override bool isUnlocked
    {
        get { return CurrentPlayer.currentSave.tutorialData.unlockPbRevive; }
    }

    /// <summary>
    /// Kept for the first fall instead of running at the start.
    /// </summary>
    public override void purchase()
    {
        isPurchased = true;
        isSelected = false;
    }

    public override void runBooster()
    {
        CurrentPlayer.ReviveAll(1f);
    }
}

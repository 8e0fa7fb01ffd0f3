/// <summary>
/// One more hero in the battle deck for this battle; the deck size goes back after it.
/// </summary>
[System.Serializable]
public class PrebattleItemMercenary : PrebattleItem
{
    private bool raised;

    public PrebattleItemMercenary()
    {
        price = 10;
    }

    public override bool isUnlocked
    {
        get { return CurrentPlayer.currentSave.tutorialData.unlockPbMercenary; }
    }

    /// <summary>
    /// Runs at once, before the battle deck is filled.
    /// </summary>
    public override void purchase()
    {
        isPurchased = true;
        isSelected = false;
        runBooster();
    }

    public override void runBooster()
    {
        if (!raised)
        {
            raised = true;
            CurrentPlayer.heroSequence.maxHeroNum++;
        }
    }

    public override void reset()
    {
        base.reset();
        if (raised)
        {
            raised = false;
            CurrentPlayer.heroSequence.maxHeroNum--;
        }
    }
}

/// <summary>
/// Collect gold or gems in battles, or own a number of heroes.
/// </summary>
[System.Serializable]
public class collectQuest : Quest
{
    public enum collectType
    {
        gold,
        gems,
        hero
    }

    public collectType myType;

    /// <summary>
    /// Gold and gems add up; for heroes the amount is the number owned now.
    /// </summary>
    public void collect(collectType type, int amount)
    {
        if (type != myType)
        {
            return;
        }
        if (type == collectType.hero)
        {
            setProgressInteger(System.Math.Min(targetAmount, System.Math.Max(progress, amount)));
        }
        else
        {
            advance(amount);
        }
    }

    protected override string ConditionKey
    {
        get { return "quest_collectQuest_" + myType; }
    }
}

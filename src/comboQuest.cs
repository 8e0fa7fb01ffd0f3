/// <summary>
/// Reach a combo of targetAmount hits; progress keeps the best combo so far.
/// </summary>
[System.Serializable]
public class comboQuest : Quest
{
    public void combo(int hits)
    {
        setProgressInteger(System.Math.Min(targetAmount, System.Math.Max(progress, hits)));
    }

    protected override string ConditionKey
    {
        get { return "quest_comboQuest"; }
    }
}

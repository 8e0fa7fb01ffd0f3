/// <summary>
/// Use upgrade items, such as xp potions.
/// </summary>
[System.Serializable]
public class researchQuest : Quest
{
    public enum researchType
    {
        xppotion
    }

    public researchType myType;

    protected override string ConditionKey
    {
        get { return "quest_researchQuest_" + myType; }
    }
}

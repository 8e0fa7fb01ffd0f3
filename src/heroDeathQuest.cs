/// <summary>
/// Counts heroes falling in battle.
/// </summary>
[System.Serializable]
public class heroDeathQuest : Quest
{
    protected override string ConditionKey
    {
        get { return "quest_heroDeathQuest"; }
    }
}

/// <summary>
/// Cast hero skills, of one hero when heroId is set and of one skill genre when skillGenre is set.
/// </summary>
[System.Serializable]
public class heroSkillQuest : Quest
{
    public int heroId;
    public string skillGenre = string.Empty;

    public void cast(int hero, int amount, string genre)
    {
        if ((heroId != 0 && heroId != hero) || (skillGenre.Length > 0 && skillGenre != genre))
        {
            return;
        }
        advance(amount);
    }

    protected override string ConditionKey
    {
        get { return "quest_heroSkillQuest_" + skillGenre; }
    }
}

using System.Collections.Generic;

/// <summary>
/// Saved state of one owned (or borrowed, negative id) hero. UpdateFromHero copies the live
/// Hero's progress back before a save.
/// </summary>
[System.Serializable]
public class HeroMetaData
{
    public int id;
    public string ownerId = string.Empty;
    public int currentXP;
    public int tier;
    public int kills;
    public int uses;
    public int skillUses;
    public int deaths;
    public bool isBorrowed;
    public bool didReceiveSkillPointFromBadge;
    public string costumeId = string.Empty;
    /// <summary>
    /// The four skill slots as "id@level"; empty for an empty slot.
    /// </summary>
    public string[] skills = new string[4];
    public List<int> completedSoloLevels = new List<int>();

    public HeroMetaData()
    {
    }

    /// <summary>
    /// A hero starting at the given level.
    /// </summary>
    public HeroMetaData(int _id, int level)
    {
        id = _id;
        currentXP = Hero.NextLevelXP(level);
    }

    public void UpdateFromHero(Hero hero)
    {
        id = hero.ID;
        currentXP = hero.CurXP;
        tier = hero.Tier;
        kills = hero.kills;
        uses = hero.uses;
        skillUses = hero.skillUses;
        deaths = hero.deaths;
        didReceiveSkillPointFromBadge = hero.didReceiveSkillPointFromBadge;
        ownerId = hero.ownerId;
        costumeId = hero.CostumeId;
        isBorrowed = hero.IsBorrowed;
        skills = new string[hero.Skills.Length];
        for (int i = 0; i < hero.Skills.Length; i++)
        {
            skills[i] = hero.Skills[i].ToStringData();
        }
    }
}

/*
 * Holds the global list of skill metadata and answers lookups over it. Init must run before any
 * query. It reads the skill configuration file, deserializes a SkillDatabase, wraps each entry in
 * SkillMetaData, sorts by ID and drops hidden skills. While enabled, the pool listens for scene
 * loads and clears every cached icon when BattleScene starts loading. GetSkillLogicInstance clones
 * the stored metadata before instantiating, so changes to a spawned skill's metadata level leave
 * the pooled entry unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillPool : Singleton<SkillPool>
{
    SkillDatabase database;

    List<SkillMetaData> skills;

    private void OnEnable()
    {
        GlobalGameController.OnLoadSceneStart += GlobalGameController_OnLoadSceneStart;
    }
    private void OnDisable()
    {
        GlobalGameController.OnLoadSceneStart -= GlobalGameController_OnLoadSceneStart;
    }
    private void GlobalGameController_OnLoadSceneStart(string sceneName)
    {
        if (sceneName == "BattleScene")
        {
            // Colabe all icons to avoid unused icons in hero selection screen
            foreach (var key in skills)
            {
                key.ClearIconReference();
            }
        }
    }

    public void Init()
    {
        string json = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("skill");
        database = JsonIO.Deserialization<SkillDatabase>(json);

        // The capacity of 99 only pre-sizes the list. Sorting happens before hidden entries are
        // removed.
        skills = new List<SkillMetaData>(99);
        foreach (var k in database.skillData)
        {
            SkillMetaData instantiated = new SkillMetaData(k);
            skills.Add(instantiated);
        }
        skills.Sort(delegate (SkillMetaData s1, SkillMetaData s2) { return s1.ID.CompareTo(s2.ID); });
        skills.RemoveAll(smd => smd.IsHidden);
    }

    public List<SkillMetaData> GetAllSkills()
    {
        // Returns the pool's own list, not a copy, so callers that modify it change the pool.
        return skills;
    }
    /// <summary>
    /// for leaderboard uploading
    /// </summary>
    /// <returns></returns>
    public string getAllSkillLevels()
    {
        // For each skill in sorted ID order, appends the owned level from the current save, or 0
        // when the skill is unowned, with no separators. For three skills at level 2, unowned and
        // level 5, the result is "205".
        string rString = string.Empty;
        foreach(var sk in skills)
        {
            int index = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.FindIndex(s => s.id == sk.ID);
            if(index >= 0)
            {
                rString += Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[index].level.ToString(); 
            }
            else
            {
                rString += "0";
            }
        }
        return rString;
    }

    public List<SkillMetaData> GetAllSkills(SkillMetaData.Genre genre)
    {
        // Because genre aliases share values, passing Genre.active or Genre.normal returns the
        // ballModifier skills.
        return skills.FindAll(sk => sk.SkillGenre == genre);
    }

    public int CountOwnedSkills(SkillMetaData.Genre genre , int heroID, ElementType elem)
    {
        // Counts the skills of this genre that the given hero ID and element may use and that
        // appear in the save's owned list. A skill listed twice in the save still counts once.
        List<SkillMetaData> tempList = skills.FindAll(sk => sk.SkillGenre == genre && sk.IsValidForHero(heroID,elem));
        int rAmount = 0;
        for (int i = 0; i < tempList.Count; i++)
        {
            int index = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.FindIndex(sk => sk.id == tempList[i].ID);
            if (index >= 0)
            {
                rAmount++;
            }
        }

        return rAmount;
    }

    public List<SkillMetaData> GetSkills(System.Predicate<SkillMetaData> match)
    {
        return skills.FindAll(match);
    }

    public SkillMetaData GetSkill(System.Predicate<SkillMetaData> match)
    {
        return skills.Find(match);
    }

    public SkillMetaData GetSkill(string id)
    {
        return skills.Find(s=>s.ID == id);
    }





    public SkillLogic GetSkillLogicInstance(string id, Transform parent, int level = 1)
    {
        SkillMetaData metaData = GetSkill(id);
        if (metaData != null)
        {
            SkillMetaData clonedMetaData = metaData.Clone();
            return clonedMetaData.InstantiateSkillLogic(parent, level);
        }
        return null;
    }

    public bool CompareSkillIdWithCondition(string skillId, System.Predicate<SkillMetaData> condition)
    {
        // An unknown skill ID yields false without calling the condition.
        int index = skills.FindIndex(s => s.ID == skillId);
        if (index > -1)
        {
            SkillMetaData pickedSkillMetaData = skills[index];
            return condition.Invoke(pickedSkillMetaData);
        }
        return false;
    }

    /// <summary>
    /// Logs genre and rarity totals. It then checks ball modifier and ultimate entries from the raw
    /// database, hidden ones included, against the element table in heroElementCheck.
    /// </summary>
    void debugShowAllSkills()
    {
        int total = skills.Count;
        int total_ballMod = skills.FindAll(smd => smd.SkillGenre == SkillMetaData.Genre.ballModifier).Count;
        int total_Ultimate = skills.FindAll(smd => smd.SkillGenre == SkillMetaData.Genre.ultimate).Count;
        int total_PassiveSkill = skills.FindAll(smd => smd.SkillGenre == SkillMetaData.Genre.passive).Count;
        int total_Normals = skills.FindAll(smd => smd.SkillRarity == SkillMetaData.Rarity.normal).Count;
        int total_Epics = skills.FindAll(smd => smd.SkillRarity == SkillMetaData.Rarity.epic).Count;
        int total_Legendary = skills.FindAll(smd => smd.SkillRarity == SkillMetaData.Rarity.legendary).Count;
        Debug.LogFormat("<color=red>[Skill Pool]</color>: Total Skills:{0},BallMods:{1},Ultimates:{2},Passives:{3},Normals:{4},Epics:{5},Legendaries:{6}", total, total_ballMod, total_Ultimate, total_PassiveSkill, total_Normals, total_Epics, total_Legendary);

        foreach (var k in database.skillData)
        {
            if(k.genre == SkillMetaData.Genre.ballModifier || k.genre == SkillMetaData.Genre.ultimate)
            {
                if(k.element != heroElementCheck(k.heroId))
                {
                    Debug.LogFormat("<color=red>[Skill Pool]</color>: The skill: {0} has element type: {1}, but its hero has element type: {2}", k.id, k.element, heroElementCheck(k.heroId));
                }
            }
        }

    }

    /// <summary>
    /// Fixed table from hero IDs to elements, used only by the debug check; IDs not listed give
    /// None.
    /// </summary>
    ElementType heroElementCheck(int id)
    {
        if (id == 10001 || id == 10005)
        {
            return ElementType.Fire;
        }
        if (id == 10002)
        {
            return ElementType.Water;
        }
        else if (id == 10003 || id == 10006)
        {
            return ElementType.Electricity;
        }
        else if (id == 10004 || id == 10007 || id == 10008)
        {
            return ElementType.Nature;
        }
        return ElementType.None;
    }
}

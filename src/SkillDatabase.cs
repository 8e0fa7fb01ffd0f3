using System.Collections.Generic;

/// <summary>
/// The skills as stored in the "skill" configuration file (JSON).
/// </summary>
[System.Serializable]
public class SkillDatabase
{
    public List<SkillMetaData.SerializedData> skillData = new List<SkillMetaData.SerializedData>();

    public static string path = "Assets/Resources/Data/Skill/SkillDatabase.json";
}

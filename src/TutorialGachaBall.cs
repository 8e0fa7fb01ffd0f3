using System.Collections.Generic;

/// <summary>
/// A scripted gacha draw of the shop tutorial: which gacha it stands for, whether it is free,
/// and the skills one of which it gives.
/// </summary>
[System.Serializable]
public class TutorialGachaBall
{
    public string gachaType;
    public bool isFree;
    public List<GatchaResult.SkillInfo> fakeSkill;
}

using System.Collections.Generic;

/// <summary>
/// Kill zombies, of one name when zombieName is set, in the listed level modes (any when empty).
/// </summary>
[System.Serializable]
public class killQuest : Quest
{
    public string zombieName = string.Empty;
    public List<LevelMode> modes = new List<LevelMode>();

    public void kill(DamagableLogic dead, LevelMode mode)
    {
        ZombieLogic zombie = dead.GetComponent<ZombieLogic>();
        if (zombie == null || (modes.Count > 0 && !modes.Contains(mode)) || (zombieName.Length > 0 && zombie.zombieName != zombieName))
        {
            return;
        }
        advance(1);
    }

    protected override string ConditionKey
    {
        get { return zombieName.Length > 0 ? "quest_killQuest_" + zombieName : "quest_killQuest"; }
    }
}

using System.Collections.Generic;

/// <summary>
/// A list of rewards, one per day for the login rewards.
/// </summary>
[System.Serializable]
public class QuestReward
{
    public List<Reward> rewardList = new List<Reward>();
}

using System.Collections.Generic;

/// <summary>
/// The rewards of one star of a level.
/// </summary>
[System.Serializable]
public class RewardListData
{
    public List<Reward> rewardList = new List<Reward>();
}

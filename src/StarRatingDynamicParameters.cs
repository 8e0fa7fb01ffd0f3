using System.Collections.Generic;

/// <summary>
/// Star rating and rewards of one level. rewards holds one list per star: first the normal stars,
/// then the elite stars, then the challenge stars, and any extra lists after them are random elite
/// rewards. superRewards are the rewards shown for the whole level.
/// </summary>
[System.Serializable]
public class StarRatingDynamicParameters
{
    public int maxNormalStar = 3;
    public int maxEliteStar = 3;
    public int maxChallengeStar = 1;
    public int normalXp;
    public int eliteXp;
    /// <summary>
    /// Battle time in seconds rated as par; 0 or less means 180.
    /// </summary>
    public float standardDuration;
    /// <summary>
    /// Total scores earning each normal star.
    /// </summary>
    public List<float> thresholds = new List<float>();
    public List<RewardListData> rewards = new List<RewardListData>();
    public List<Reward> superRewards = new List<Reward>();

    /// <summary>
    /// Makes sure every star has its reward list.
    /// </summary>
    public void Init()
    {
        if (thresholds == null)
        {
            thresholds = new List<float>();
        }
        if (superRewards == null)
        {
            superRewards = new List<Reward>();
        }
        if (rewards == null)
        {
            rewards = new List<RewardListData>();
        }
        while (rewards.Count < maxNormalStar + maxEliteStar + maxChallengeStar)
        {
            rewards.Add(new RewardListData());
        }
    }
}

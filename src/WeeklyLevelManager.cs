using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Setup of the weekly level (Resources/Data/Weekly/WeeklyLevelManager.json): per weekday from
/// Sunday its level, the challenges, the rewards always given and the stones that rotate by day.
/// </summary>
[System.Serializable]
public class WeeklyLevelManager
{
    public static string path = "Assets/Resources/Data/Weekly/WeeklyLevelManager.json";

    public List<WeeklyLevelData> weeklyLevelDataList = new List<WeeklyLevelData>();
    public List<WeeklyChallengData> weeklyChallengeData = new List<WeeklyChallengData>();
    public List<Reward> defaultRewardData = new List<Reward>();
    public List<Reward> heroStoneRewards = new List<Reward>();
    public List<Reward> puStoneRewards = new List<Reward>();

    /// <summary>
    /// Reads the shipped setup; null when it cannot.
    /// </summary>
    public static WeeklyLevelManager Load()
    {
        WeeklyLevelManager manager = JsonIO.Deserialization<WeeklyLevelManager>(JsonIO.ImportJsonFromFile(Application.dataPath + path.Substring("Assets".Length)));
        if (manager == null)
        {
            Debug.LogError("Failed to load the weekly level setup at path: " + path);
        }
        return manager;
    }

    public Reward GetHeroStoneRewardOfTheDay(int dayOfYear)
    {
        return RewardOfTheDay(heroStoneRewards, dayOfYear);
    }

    public Reward GetPuStoneRewardOfTheDay(int dayOfYear)
    {
        return RewardOfTheDay(puStoneRewards, dayOfYear);
    }

    /// <summary>
    /// A copy of the entry the day falls on, going round the list; of type none for an empty list.
    /// </summary>
    static Reward RewardOfTheDay(List<Reward> rewards, int dayOfYear)
    {
        if (rewards.Count == 0)
        {
            return new Reward(ItemType.none, 0);
        }
        Reward reward = rewards[dayOfYear % rewards.Count];
        return new Reward(reward.myRewardType, reward.amount, reward.param_1, reward.param_2);
    }
}

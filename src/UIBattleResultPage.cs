using System.Collections.Generic;

/// <summary>
/// The rewards of a finished battle: giveRewards grants them for good; DecorateReward raises the
/// collected gold or gems by the global reward bonus of the player's zombie cards.
/// </summary>
public static class UIBattleResultPage
{
    public static void giveRewards(List<Reward> rewards)
    {
        foreach (Reward reward in rewards)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(reward);
        }
    }

    /// <summary>
    /// A new reward of the same type, its amount times one plus the bonus, rounded down.
    /// </summary>
    public static Reward DecorateReward(Reward reward)
    {
        float bonus = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.GlobalRewardMultiplier);
        return new Reward(reward.myRewardType, (int)(reward.amount * (1f + bonus)), reward.param_1, reward.param_2);
    }
}

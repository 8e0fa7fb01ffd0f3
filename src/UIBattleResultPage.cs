using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

/// <summary>
/// The rewards of a finished battle and the actions of the result page's buttons: giveRewards
/// grants rewards for good; DecorateReward raises the collected gold or gems by the global reward
/// bonus of the player's zombie cards.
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

    /// <summary>
    /// A killed player may revive while the battle has a free revive or a video revive left.
    /// </summary>
    public static bool CanRevive
    {
        get
        {
            BattleController battle = SingleInstance<BattleController>.Instance;
            return !battle.forceNoRevive && battle.freeReviveTime + battle.videoReviveTime > 0;
        }
    }

    /// <summary>
    /// Banks the battle's take once, online through the level-finish report and offline through
    /// playerFinishLevel, then leaves the battle for the map.
    /// </summary>
    public static void Collect()
    {
        SingleInstance<BattleUILogic>.Instance.postBattlePanel.panel.SetActive(false);
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            // LoseBattle has counted a loss's take for the quests and statistics: it is only banked.
            if (SingleInstance<BattleController>.Instance.CurrentBattleResult == BattleController.Result.lose)
            {
                player.addToBank(ItemType.gold, player.collectedCoins);
                player.addToBank(ItemType.gems, player.collectedDiamonds);
            }
            else
            {
                player.playerFinishLevel();
            }
            Singleton<CommunicationController>.Instance.FinishPos();
        }
        else
        {
            Singleton<CommunicationController>.Instance.LevelFinishComm();
        }
        BattleController battle = SingleInstance<BattleController>.Instance;
        battle.StartCoroutine(battle.QuitBattleCoroutine());
    }

    /// <summary>
    /// A watched video doubles the take and reports it; collect then leaves.
    /// </summary>
    public static void DoubleLoot()
    {
        ShowVideo(() =>
        {
            SingleInstance<BattleUILogic>.Instance.postBattlePanel.videoButton.gameObject.SetActive(false);
            Singleton<CommunicationController>.Instance.VideoFinished();
        });
    }

    /// <summary>
    /// Records the loss (quests, statistics, the survival score), then collects.
    /// </summary>
    public static void GiveUp()
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        battle.LoseBattle();
        Singleton<CommunicationController>.Instance.InitPos(battle.CurrentBattleResult);
        Collect();
    }

    /// <summary>
    /// A free revive is used first, then a watched video.
    /// </summary>
    public static void Revive()
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle.freeReviveTime > 0)
        {
            battle.freeReviveTime--;
            ReviveInSitu();
        }
        else
        {
            ShowVideo(() =>
            {
                battle.videoReviveTime--;
                ReviveInSitu();
            });
        }
    }

    static void ReviveInSitu()
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        SingleInstance<BattleUILogic>.Instance.postBattlePanel.panel.SetActive(false);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.ReviveAll();
        battle.StartCoroutine(battle.ReviveHeroInSitu());
    }

    static void ShowVideo(Action onWatched)
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = result =>
        {
            if (result == ShowResult.Finished)
            {
                onWatched();
            }
        };
        SingleInstance<BattleUILogic>.Instance.StartCoroutine(Singleton<UnityAdManager>.Instance.showSimpleAd(options));
    }
}

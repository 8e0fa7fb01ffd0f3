/*
 * Drives the check-in panel. showPanel opens it when the save flag is set and the player has gone
 * far enough on the map, then requests the reward bundle from PlayFab. The answer arrives through
 * a static event. It picks a reward list by the player's best survival score, resets saved streak
 * counters that no longer fit the list, and rebuilds one tile per day. Hiding the panel waits for
 * the reward popup to close before moving on to the ticket delivery or bundle promotion panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_LoginRewardPanel : UI_Panel
{
    public GameObject itemPrefab;
    public Transform contentPanel;

    [HideInInspector]
    public int rewardListSize;

    private bool hasLoaded;

    /// <summary>
    /// The handler is subscribed before the request so it is in place when the result arrives.
    /// receiveLoginRewards removes it again, so each request is handled once.
    /// </summary>
    public void initPanel()
    {
        hasLoaded = true;
        PlayFabManager.onRetrievedLoginRewards += receiveLoginRewards;
        Singleton<PlayFabManager>.Instance.getLoginRewards();
    }

    /// <summary>
    /// Keeps the last entry whose threshold the highest survival score meets, so entries must be
    /// ordered by rising threshold for the best tier to win. Example with thresholds 0, 500 and
    /// 2000 and a score of 800: the 500 entry is chosen. If no threshold is met, the list stays
    /// empty.
    /// </summary>
    public QuestReward calculateRewardList(LoginRewardBundle bundle)
    {
        if (bundle != null)
        {
            QuestReward list = new QuestReward();
            int highestScore = 0;

            highestScore = Singleton<Statistics>.Instance.stats.Find(stat => stat.statisticName == Statistics.trackedStatistic.S_Highest_Survival_Score).value;

            for (int i = 0; i < bundle.list.Length; i++)
            {
                if (highestScore >= bundle.list[i].threshold)
                {
                    list = bundle.list[i].loginRewardList;
                }
            }

            return list;
        }
        return new QuestReward();
    }

    public void initLoginRewards(QuestReward rewardList)
    {
        // Stored for claim on each tile, which uses it to decide when the streak wraps.
        rewardListSize = rewardList.rewardList.Count;
        // Old tiles are removed before new ones are added, so opening the panel again does not
        // duplicate days.
        foreach (Transform child in contentPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // Days are numbered from 1 in list order, matching the 1-based loginDays counter that each
        // tile compares against.
        int i = 1;
        foreach (Reward item in rewardList.rewardList)
        {
            GameObject panelItem = Instantiate(itemPrefab, transform.position, transform.rotation);
            panelItem.transform.SetParent(contentPanel);

            panelItem.transform.localScale = Vector3.one;
            panelItem.GetComponent<UI_LoginReward>().setItem(item, i);
            i++;
        }
    }

    public void receiveLoginRewards(LoginRewardBundle bundle, bool doReceived)
    {
        PlayFabManager.onRetrievedLoginRewards -= receiveLoginRewards;
        if (doReceived)
        {
            QuestReward loginRewards = calculateRewardList(bundle);

            // Saved progress beyond the list length, for example after the list got shorter,
            // restarts the streak at day 1 before the tiles are built.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDaysClaimed > loginRewards.rewardList.Count ||
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays > loginRewards.rewardList.Count)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays = 1;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDaysClaimed = 0;
            }

            // An empty list hides the panel but still runs initLoginRewards, which then only
            // clears the old tiles.
            if (loginRewards.rewardList.Count <= 0)
            {
                hidePanel();
            }

            initLoginRewards(loginRewards);
        }
		else
        {
            hidePanel();
        }
    }

    public void showPanel()
    {
        // Opens only when the save flag is set and farthestLevelPointId is at least 3.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.showLoginRewardPanel && 
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 3)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen));
            background.SetActive(true);
            foreground.SetActive(true);
            myAnimator.Play("Panel_Focus", -1, 0);
            initPanel();
        }
    }

	public void hidePanel()
    {
        if (background != null || foreground != null)
        {
            background.SetActive(false);
            foreground.SetActive(false);
        }
        StartCoroutine(waitForRewardPanel());
    }

    /// <summary>
    /// Checks every frame until the reward popup's foreground is inactive. It then shows ticket
    /// delivery if any listed tutorial flag is set or the player is VIP, and otherwise lets the
    /// bundle promotion panel check its own conditions. Nothing follows when the reward panel or
    /// the ticket panel is missing.
    /// </summary>
    IEnumerator waitForRewardPanel()
    {
        if (SingleInstance<UI_RewardPanel>.Instance != null)
        {
            while (SingleInstance<UI_RewardPanel>.Instance.foreground.activeSelf) // waits until RewardPanelDone
            {
                yield return null;
            }

            if (SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel != null)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly1 || Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly2 ||
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.survival || Singleton<GlobalGameController>.Instance.CurrentPlayer.isVIP)
                {
                    SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.showPanel();
                    SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.initPanel();
                }
                else
                {
                    SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.checkConditions();
                }
            }
        }
    }
}

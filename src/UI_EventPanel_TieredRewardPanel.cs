using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward tier of an event activity in the event panel: progress towards the tier, and a
/// claim button while it is reached and not claimed. Claiming marks the tier claimed at once and
/// asks the server for its rewards (ActivityPool.serverClaimQuest); eventCallback refreshes every
/// tier shown, after the server answered.
/// </summary>
public class UI_EventPanel_TieredRewardPanel : MonoBehaviour
{
    private static event Action onEventCallback;

    public Text progressText;
    public Button claimButton;
    public GameObject claimedMark;

    public int myIndex;
    public tieredActivityReward myTAR;
    public Activity_PlayerAction myAPA;

    public static void eventCallback()
    {
        if (onEventCallback != null)
        {
            onEventCallback();
        }
    }

    void OnEnable()
    {
        onEventCallback += Refresh;
    }

    void OnDisable()
    {
        onEventCallback -= Refresh;
    }

    public void init(int index, tieredActivityReward tar, Activity_PlayerAction apa)
    {
        myIndex = index;
        myTAR = tar;
        myAPA = apa;
        Refresh();
    }

    bool Claimed
    {
        get { return myAPA.ClaimedRewards.Contains(myIndex); }
    }

    void Refresh()
    {
        progressText.text = Mathf.Min(myAPA.currentAmount, myTAR.neededAmount) + "/" + myTAR.neededAmount;
        claimButton.interactable = !Claimed && myAPA.currentAmount >= myTAR.neededAmount;
        claimedMark.SetActive(Claimed);
    }

    public void claim()
    {
        if (Claimed || myAPA.currentAmount < myTAR.neededAmount)
        {
            return;
        }
        List<string> vcCodes = new List<string>();
        List<int> vcAmounts = new List<int>();
        List<string> itemIds = new List<string>();
        List<int> itemAmounts = new List<int>();
        List<combinedReward> rewards = new List<combinedReward>();
        foreach (Reward reward in myTAR.myRewards)
        {
            rewards.Add(new combinedReward(reward, false));
            string code = PlayFabManager.ItemTypeToVirtualCurrency(reward.myRewardType);
            if (!string.IsNullOrEmpty(code))
            {
                vcCodes.Add(code);
                vcAmounts.Add(reward.amount);
                continue;
            }
            ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(reward);
            if (item != null)
            {
                itemIds.Add(item.ItemId);
                itemAmounts.Add(reward.amount);
            }
        }
        // Marked claimed before the server answers; ActivityPool takes it back if the claim fails.
        myAPA.ClaimedRewards.Add(myIndex);
        Singleton<ActivityPool>.Instance.savePlayerActivityData();
        Refresh();
        Singleton<ActivityPool>.Instance.serverClaimQuest(vcCodes.ToArray(), vcAmounts.ToArray(), itemIds.ToArray(), itemAmounts.ToArray(),
            new PlayerSaveZipper().ZipQuestBasicData(), myAPA, myIndex, rewards);
    }
}

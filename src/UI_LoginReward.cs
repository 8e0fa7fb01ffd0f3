/*
 * Fills one day tile of the check-in list and handles claiming it. The panel calls setItem for
 * each reward with a 1-based day, and the tile compares that day with the saved loginDays counter
 * to mark it as claimed, claimable today, or upcoming. claim grants the stored reward, advances
 * the saved streak counters and wraps them back to day 1 once the list is used up. It then hides
 * the panel and uploads the basic save data. createItems spawns the flying value effect for gold
 * and gems only.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_LoginReward : MonoBehaviour
{
    public Image BGImage;
    public TextMeshProUGUI itemAmount;

    public Image itemImage;
    public Image itemCheckmark;
    public Image selectedImage;

    public Text itemDay;
    public UI_TooltipHandler myTooltipHandler;
    public Button claimButton;

    private Reward myReward;

    /// <summary>
    /// The button, highlight and checkmark are reset first because the tile is set up from scratch,
    /// and only the day equal to loginDays turns them back on. Example with loginDays 3: days 1 and
    /// 2 are greyed and checked, day 3 becomes claimable and is labeled as today, and day 4 onward
    /// stays plain.
    /// </summary>
    public void setItem(Reward item, int day)
    {
        claimButton.interactable = false;
        selectedImage.gameObject.SetActive(false);
        itemCheckmark.gameObject.SetActive(false);

        // If the localized format is not valid for String.Format, the tile falls back to a fixed
        // label, so day 3 reads DAY 03.
        try
        {
            itemDay.text = String.Format(Singleton<TextDatabase>.Instance.uielementData.checkinrewards_day_format, day);
        }
        catch (FormatException)
        {
            itemDay.text = String.Format("DAY {0:D2}", day);
        }

        if (day < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays)
        {
            itemImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
            itemCheckmark.gameObject.SetActive(true);
        }

        if (day == Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays)
        {
            claimButton.interactable = true;
            selectedImage.gameObject.SetActive(true);
            myTooltipHandler.canTriggerByPress = false;
            itemDay.text = Singleton<TextDatabase>.Instance.uielementData.checkinrewards_today;
        }

        myReward = item;

        // Gem icons step up with the amount because each later check overwrites the earlier one: 5
        // gems use gems_02, 50 use gems_04 and 150 use gems_06.
        if (item.myRewardType == ItemType.gems)
        {
            itemImage.transform.localScale = Vector3.one * 0.9f;
            itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_gems_02");
            if (myReward.amount >= 10)
            {
                itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_gems_04");
            }
            if (myReward.amount >= 100)
            {
                itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_gems_06");
            }
            itemAmount.text = "x" + myReward.amount;

        }
        else if (item.myRewardType == ItemType.gold)
        {
            itemImage.transform.localScale = Vector3.one * 0.9f;
            itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_coins_02");

           
            // Gold follows the same overwrite pattern: under 3000 keeps coins_02, 3000 to 4999
            // uses coins_05, and 5000 and up uses coins_06.
            if (myReward.amount >= 3000)
            {
                itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_coins_05");
            }
            if (myReward.amount >= 5000)
            {
                itemImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon("UI_shopview_coins_06");
            }
            itemAmount.text = "x" + myReward.amount;

        }
        else if (item.myRewardType == ItemType.vitality)
        {
            itemImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.vitImage;
            // Setting both offsets to the same vector moves the icon's rect up by 20 units without
            // changing its size.
            itemImage.GetComponent<RectTransform>().offsetMin = new Vector2(0,20);
            itemImage.GetComponent<RectTransform>().offsetMax = new Vector2(0, 20);
            itemAmount.text = "x" + myReward.amount;
        }
        else
        {
            Item temp = Singleton<ItemPool>.Instance.RewardToItem(item);
            // Other reward types take their icon from the pooled item. If no item matches, the
            // sprite and amount keep the prefab's values.
            if (temp != null)
            {
                itemImage.sprite = temp.GetIconSprite();
                itemAmount.text = "x" + myReward.amount;
            }
        }

        // Currency rewards show only their name, and other items add the description after a
        // comma. Without a matching item the tooltip is cleared.
        Item title = Singleton<ItemPool>.Instance.RewardToItem(myReward);
        if (title != null)
        {
            if (item.isCurrency)
            {
                myTooltipHandler.tooltipText = title.GetDisplayName();
            }
            else
            {
                myTooltipHandler.tooltipText = String.Format("{0}, {1}", title.GetDisplayName(), title.GetDescription);
            }
        }
        else
        {
            myTooltipHandler.tooltipText = string.Empty;
        }
    }

    /// <summary>
    /// The shared reward panel is reset before the reward is granted and shown afterwards. Both
    /// steps are skipped when no panel instance exists.
    /// </summary>
    public void claim()
    {
        if (SingleInstance<UI_RewardPanel>.Instance != null)
        {
            SingleInstance<UI_RewardPanel>.Instance.resetPanel();
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(myReward);
        if (SingleInstance<UI_RewardPanel>.Instance != null)
        {
            SingleInstance<UI_RewardPanel>.Instance.showPanel();
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDaysClaimed++;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays++;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.totalLoginDays++;

        // Wraps the streak once the whole list has been claimed. Example with 7 rewards: claiming
        // day 7 raises loginDaysClaimed to 7, which meets the list size, so loginDays returns to 1
        // and loginDaysClaimed to 0. totalLoginDays keeps counting.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDaysClaimed >= SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.rewardListSize ||
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays > SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.rewardListSize)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDays = 1;
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.loginDaysClaimed = 0;
        }

        // Clearing the flag stops showPanel from opening the panel again until something sets it
        // back.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.showLoginRewardPanel = false;
        SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.hidePanel();

        // Update online
        string cloudSave = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData);
        // The JSON is built after all the counter changes above, so the uploaded basic data
        // already holds the advanced or reset streak and the cleared flag.
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(
            new Dictionary<string, string>(1)
                {
                    {"basic", cloudSave}
                });
    }

    /// <summary>
    /// Only gold and gems spawn the value effect, starting at this tile's position. Nothing happens
    /// when the map canvas has no adder.
    /// </summary>
    public void createItems()
    {
        if (myReward.myRewardType == ItemType.gold || myReward.myRewardType == ItemType.gems)
        {
            if (SingleInstance<MapCanvas>.Instance.FXValueAdder != null)
            {
                SingleInstance<MapCanvas>.Instance.FXValueAdder.createAmount(myReward.myRewardType, myReward.amount, transform.position);
            }
        }
    }
}

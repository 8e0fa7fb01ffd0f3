using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The popup listing the rewards just received. Rewards are added to the list (addList) while
/// they are granted; showPanel shows them; hiding the panel, or resetPanel, empties the list.
/// </summary>
public class UI_RewardPanel : UI_Panel
{
    /// <summary>
    /// One entry of the list: icon, name and amount, and whether it was drawn at random.
    /// </summary>
    public class IconName
    {
        public Sprite icon;
        public string name;
        public int amount;
        public bool isRandom;

        public IconName(Sprite _icon, string _name, int _amount, bool _isRandom = false)
        {
            icon = _icon;
            name = _name;
            amount = _amount;
            isRandom = _isRandom;
        }
    }

    public readonly List<IconName> rewardList = new List<IconName>();

    public void addList(IconName entry)
    {
        rewardList.Add(entry);
    }

    public void addList(Reward reward, bool isRandom)
    {
        rewardList.Add(ToEntry(reward, reward.amount, isRandom));
    }

    public void addList(Reward reward, int amount)
    {
        rewardList.Add(ToEntry(reward, amount, false));
    }

    public void resetPanel()
    {
        rewardList.Clear();
    }

    public override void hidePanel()
    {
        base.hidePanel();
        resetPanel();
    }

    /// <summary>
    /// The item of the reward gives the icon, its "_n" text the name (its id when there is none).
    /// </summary>
    static IconName ToEntry(Reward reward, int amount, bool isRandom)
    {
        ZombieRollerz.Item item = Singleton<ItemPool>.Instance.RewardToItem(reward);
        if (item == null)
        {
            return new IconName(null, reward.myRewardType.ToString(), amount, isRandom);
        }
        string itemName;
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(item.ItemId + "_n", out itemName))
        {
            itemName = item.ItemId;
        }
        return new IconName(item.GetIconSprite(), itemName, amount, isRandom);
    }
}

/*
 * Sets up one loot tile: an icon, an amount label, and either a tooltip or, for ball templates, a
 * visible name label. Several setItem overloads fill it from inventory metadata, an item type, an
 * item or a reward. They store the item or reward that the read-only properties answer from later,
 * and the properties prefer the resolved item over the reward. A counter coroutine animates the
 * amount label between two values. Other helpers play the double-loot popup, spawn flying value
 * effects and shorten large numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;



public class UI_LootTemplate : MonoBehaviour
{
    public Image lootImage;
    public Image bgImage;
    public GameObject doubleIcon;
    public TextMeshProUGUI lootAmount;
    public GameObject randomIcon;

    private UI_TooltipHandler tooltipHandler;
    private Reward myReward;
    private ZombieRollerz.Item myItem;

    [Header("Ball reward Template")]

    public bool isBallTemplate = false;

    public TextMeshProUGUI name;

    [Header("Counter Variables")]
    public int counterBase;
    public int counterDestination;
    /// <summary>
    /// The current animated value, shown truncated to an int.
    /// </summary>
    float counter = 0;
    public float counterTime = 0.5f;
    private float counterTimer;

    UISpritePop mySpritePop;

    /// <summary>
    /// When set, enabling the tile refreshes its amount from the player's inventory.
    /// </summary>
    [HideInInspector]
    public bool isInventoryItem = false;

    public Reward MyReward
    {
        get { return myReward; }
    }

    public ZombieRollerz.Item MyItem
    {
        get { return myItem; }
    }

    /// <summary>
    /// When an item is set, this reads the live amount the player holds. A reward without an item
    /// uses its own amount, and otherwise the result is 0.
    /// </summary>
    public int Amount
    {
        get
        {
            if (myItem != null)
            {
                return Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(myItem.ItemId);
            }
            else if (MyReward.myRewardType != ItemType.none)
            {
                return MyReward.amount;
            }
            return 0;
        }
    }

    /// <summary>
    /// The item is looked up from the reward on first use and cached in myItem. After that, this
    /// property, Description and Amount all take the item path.
    /// </summary>
    public string Name
    {
        get
        {
            if (MyItem != null)
            {
                return myItem.GetDisplayName();
            }
            else if (MyReward.myRewardType != ItemType.none)
            {
                myItem = Singleton<ItemPool>.Instance.RewardToItem(MyReward);
                return myItem != null ? myItem.GetDisplayName() : string.Empty;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Uses the same lookup and caching as Name.
    /// </summary>
    public string Description
    {
        get
        {
            if (MyItem != null)
            {
                return myItem.GetDescription;
            }
            else if (MyReward.myRewardType != ItemType.none)
            {
                myItem = Singleton<ItemPool>.Instance.RewardToItem(MyReward);
                return myItem != null ? myItem.GetDescription : string.Empty;
            }
            return string.Empty;

        }
    }

    /// <summary>
    /// Checks the item's class when an item is present, and otherwise the reward type.
    /// </summary>
    public bool IsCostume
    {
        get
        {
            if (myItem != null)
            {
                if (myItem is Costume)
                {
                    return true;
                }
                return false;
            }
            else if (MyReward.myRewardType != ItemType.none)
            {
                if (MyReward.myRewardType == ItemType.costume)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    public bool IsHero
    {
        get
        {
            if (myItem != null)
            {
                if (myItem is HeroItem)
                {
                    return true;
                }
                return false;
            }
            else if (MyReward.myRewardType != ItemType.none)
            {
                if (myReward.myRewardType == ItemType.HeroCharacter)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns 10001 whenever the tile is not a hero. Heroes from a reward take their ID from
    /// param_1, which must parse as an integer.
    /// </summary>
    public int heroID
    {
        get
        {
            if (!IsHero)
            {
                return 10001;
            }

            if (myItem != null)
            {
                return (myItem as HeroItem).heroID;
            }

            else if (MyReward.myRewardType != ItemType.none)
            {
                if (myReward.myRewardType == ItemType.HeroCharacter)
                {
                    return int.Parse(MyReward.param_1);
                }
            }
            return 10001;
        }
    }

    /// <summary>
    /// Caches the tooltip handler and sprite pop each time the tile is enabled, because
    /// setToolTipText and the counter depend on them.
    /// </summary>
    void OnEnable()
    {
        tooltipHandler = GetComponent<UI_TooltipHandler>();
        mySpritePop = GetComponent<UISpritePop>();

        if (isInventoryItem && myItem != null)
        {
            updateItemAmount(myItem);
        }
    }

    public void updateInventoryItem()
    {
        if (isInventoryItem && myItem != null)
        {
            updateItemAmount(myItem);
        }
    }

    /// <summary>
    /// Ball templates show the text in the name label. Other tiles clear that label and put the
    /// text in the tooltip, and do nothing if no tooltip handler was cached.
    /// </summary>
    public void setToolTipText(string text)
    {
        if (isBallTemplate)
        {
            name.text = text;
        }
        else if (tooltipHandler != null)
        {
            if (name != null)
            {
                name.text = string.Empty;
            }
            tooltipHandler.tooltipText = text;
        }
    }

    public void setCounter(int baseValue)
    {
        counter = 0;
        counterBase = baseValue;
    }

    /// <summary>
    /// Stops every coroutine on this tile first, so an earlier count cannot keep writing to the
    /// label.
    /// </summary>
    public void startCounter(int destValue)
    {
        counterDestination = destValue;
        StopAllCoroutines();
        StartCoroutine(counterCoroutine());
    }

    /// <summary>
    /// Lerps on unscaled time, so it also runs when the time scale is zero. Example: base 100,
    /// destination 300 and counterTime 0.5 give a label of 200 after 0.25 s. Mathf.Lerp clamps its
    /// factor, so the last frame shows exactly the destination before the pop plays.
    /// </summary>
    public IEnumerator counterCoroutine()
    {
        counterTimer = 0;
        while (counterTimer < counterTime)
        {
            counterTimer += Time.unscaledDeltaTime;
            counter = Mathf.Lerp(counterBase, counterDestination, counterTimer / counterTime);
            lootAmount.text = String.Format("{0}", (int)counter);
            yield return null;
        }
        if (mySpritePop != null)
        {
            mySpritePop.Pop();
        }
    }

    /// <summary>
    /// Shows the double icon, restarts its popup and the tile's own animation from the start, and
    /// plays a positive sound.
    /// </summary>
    public void DoubleLootAnim()
    {
        doubleIcon.SetActive(true);
        doubleIcon.GetComponent<Animator>().Play("Popup", -1, 0);
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.generic_positive));
        GetComponent<Animator>().Play("PopupBig", -1, 0);
    }

    /// <summary>
    /// Spawns the effect for any reward type, using the amount stored by setItem(Reward).
    /// </summary>
    public void createItems()
    {
        if (SingleInstance<MapCanvas>.Instance.FXValueAdder != null)
        {
            SingleInstance<MapCanvas>.Instance.FXValueAdder.createAmount(myReward.myRewardType, myReward.amount, transform.position);
        }
    }

    public void setIconAndTooltipOnly(Sprite icon, string name)
    {
        lootImage.sprite = icon;
        lootAmount.text = string.Empty;
        setToolTipText(name);
    }
    /// <summary>
    /// Amounts of 0 and 1 are left blank, so single items show only the icon.
    /// </summary>
    public void setIconAndTooltipOnly(Sprite icon, string name, int amount)
    {
        setIconAndTooltipOnly(icon, name);
        lootAmount.text = amount.ToString();
        if (lootAmount.text == "1" || lootAmount.text == "0")
        {
            lootAmount.text = string.Empty;
        }
    }

    public void setIconAndTooltipOnly(Sprite icon, string name, bool isRandom)
    {
        lootImage.sprite = icon;
        lootAmount.text = string.Empty;
        setToolTipText(name);
        if (isRandom)
        {
            // Random entries tint the tile's own Image.
            GetComponent<Image>().color = new Color(1, 148.0f / 255.0f, 1, 1);
        }
    }


    /// <summary>
    /// Looks the item up by ID and prefers the localized name stored under the ID plus _n, falling
    /// back to DisplayName. The amount label is set even when no item matches.
    /// </summary>
    public void setItem(ItemMetaData imd)
    {
        myItem = Singleton<ItemPool>.Instance.items.Find(i => i.ItemId == imd.id);
        if (myItem != null)
        {
            lootImage.sprite = myItem.GetIconSprite();
            string tmpString = string.Empty;
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(myItem.ItemId + "_n", out tmpString))
            {
                tmpString = myItem.DisplayName;
            }
            setToolTipText(tmpString);
        }
        lootAmount.text = String.Format("x{0}", imd.amount);
    }

    /// <summary>
    /// Uses the first pooled item of the type and reads the count from the player's bank. The bank
    /// and the text dictionary must contain the keys, because their indexers throw otherwise.
    /// </summary>
    public void setItem(ItemType itemType)
    {
        myItem = Singleton<ItemPool>.Instance.items.Find(i => i.getType() == itemType);
        if (myItem != null)
        {
            lootImage.sprite = myItem.GetIconSprite();
            lootAmount.text = String.Format("x{0}", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[itemType]);
            setToolTipText(Singleton<TextDatabase>.Instance.uielementDict[myItem.ItemId + "_n"]);
        }
    }

    public void setItemAmount(int amount, bool withX)
    {
        if (withX)
        {
            lootAmount.text = String.Format("x{0}", amount);
        }
        else
        {
            lootAmount.text = amount.ToString();
        }
    }

    /// <summary>
    /// With an inventory entry, this sets the amount and the tooltip, and powerup and soul stones
    /// show their description instead of their name. Items without an entry read the count from the
    /// bank by type. When neither source has it, the label stays as it was.
    /// </summary>
    public void updateItemAmount(ZombieRollerz.Item item)
    {
        if (item != null)
        {
            ItemMetaData imd = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(imdata => imdata.id == item.ItemId);
            if (imd != null)
            {
                lootAmount.text = String.Format("x{0}", imd.amount);
                if (item is ZombieRollerz.PowerupStone || item is ZombieRollerz.SoulStone)
                {
                    setToolTipText(myItem.GetDescription);
                }
                else
                {
                    setToolTipText(Singleton<TextDatabase>.Instance.uielementDict[myItem.ItemId + "_n"]);
                }
            }
            else
            {
                int val = 0;
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank.TryGetValue(item.Type, out val))
                {
                    lootAmount.text = String.Format("x{0}", val);
                }
            }
        }
    }

    /// <summary>
    /// Expects the player to hold an inventory entry for the item, because its amount is read
    /// without a null check.
    /// </summary>
    public void setItem(ZombieRollerz.Item item)
    {
        myItem = item;

        if (myItem != null)
        {
            ItemMetaData imd = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(imdata => imdata.id == item.ItemId);
            lootImage.sprite = item.GetIconSprite();
            lootAmount.text = String.Format("x{0}", imd.amount);
            setToolTipText(Singleton<TextDatabase>.Instance.uielementDict[myItem.ItemId + "_n"]);
        }
    }

    /// <summary>
    /// The raw amount is written first and then replaced by the compacted form, so 12345 ends up as
    /// 12.3K.
    /// </summary>
    public void setItem(Reward re)
    {
        myReward = re;
        lootAmount.text = re.amount.ToString();
        myItem = Singleton<ItemPool>.Instance.RewardToItem(re);
        if (myItem != null)
        {
            lootImage.sprite = myItem.GetIconSprite();
            setToolTipText(myItem.GetDescription);
        }
        lootAmount.text = valueCompacter(re.amount);
    }

    public void disableBG()
    {
        if (bgImage != null)
        {
            bgImage.enabled = false;
        }

    }

    /// <summary>
    /// Below 10000 the number is shown in full. Below a million, integer division drops everything
    /// under the hundreds: 12345 becomes 123, then 12.3, shown as 12.3K. From a million up, it
    /// keeps thousandths of a million: 1234567 becomes 1234, then 1.234M. The first three branches
    /// cover every int, so the last one is not reached.
    /// </summary>
    public string valueCompacter(int iValue)
    {
        if (iValue < 10000)
        {
            return iValue.ToString();
        }
        else if (iValue >= 10000 && iValue < 1000000)
        {
            float relValue = ((iValue / 100) / 10.0f);
            return (relValue.ToString() + "K");
        }
        else if (iValue >= 1000000)
        {
            float relValue = (iValue / 1000) / 1000.0f;
            return (relValue.ToString() + "M");
        }
        else
        {
            return iValue.ToString();
        }
    }
}

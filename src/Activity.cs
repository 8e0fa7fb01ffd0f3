/*
 * Defines the activity types that live inside events, plus the static entry points that game code
 * calls to report player actions to them. Each static reporter walks every event in the
 * ActivityPool singleton and skips events whose isEventActive is false. It then forwards the call
 * to activities of one subclass, whose own add or set filters on item type, progress type or
 * costume ID. Player-action subclasses build up currentAmount toward the neededAmount thresholds
 * of their tiered rewards, while passive-bonus subclasses only describe multipliers and their
 * display text and icons. Progress, costume and quest activities can also recompute currentAmount
 * from current game state through updateProgress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

/// <summary>
/// Base class of old and current activity types
/// </summary>
[System.Serializable]
public class Activity
{
    /// <summary>
    /// Matched against ActivityMetaData.activityID, together with the event's eventID, when
    /// progress is copied to and from the player save.
    /// </summary>
    public string activityID;

    // Progression Event Checking
    public static void progression_Add(Activity_Progress.progressType pt, int amount)
    {
        // Offers amount to every Activity_Progress in an active event. Activity_Progress.add
        // ignores it unless its myType equals pt, so one call can advance matching activities in
        // several events at once.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Progress)
                    {
                        (act as Activity_Progress).add(pt, amount);
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Overwrites rather than accumulates: each Activity_Progress of type pt in an active event
    /// gets currentAmount equal to amount.
    /// </summary>
    public static void progression_SetAll(Activity_Progress.progressType pt, int amount)
    {
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Progress)
                    {
                        (act as Activity_Progress).set(pt, amount);
                    }
                }
            }
        }
        
    }

    // Consume Event Checking

    public static void consumeItem_Add (ItemType item, int amount)
    {
        // Only Activity_Consume entries whose item equals the given ItemType change. Activities in
        // inactive events keep their amount, so consumption outside an event's dates or weekdays
        // is not counted.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Consume)
                    {
                        (act as Activity_Consume).add(item, amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the total outright for matching Activity_Consume entries in active events.
    /// </summary>
    public static void consumeItem_SetAll(ItemType item, int amount)
    {
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Consume)
                    {
                        (act as Activity_Consume).set(item, amount);
                    }
                }
            }
        }
    }

    //Collection

    public static void collectItem_Add(ItemType item, int amount)
    {
        // Same walk as consumeItem_Add but aimed at Activity_Collection, so consuming and
        // collecting one ItemType are tracked by different activities.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Collection)
                    {
                        (act as Activity_Collection).add(item, amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overwrites the amount of matching Activity_Collection entries in active events.
    /// </summary>
    public static void collectItem_SetAll(ItemType item, int amount)
    {
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Collection)
                    {
                        (act as Activity_Collection).set(item, amount);
                    }
                }
            }
        }
    }

    //Collect Costumes
    public static void collectCostume_Add(string costumeID, int amount)
    {
        // Costume matches use string equality on costumeID; an ID that no activity uses changes
        // nothing.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Collection_Costume)
                    {
                        (act as Activity_Collection_Costume).add(costumeID, amount);
                    }
                }
            }
        }
    }

    public static void collectCostume_SetAll(string costumeID, int amount)
    {
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_Collection_Costume)
                    {
                        (act as Activity_Collection_Costume).set(costumeID, amount);
                    }
                }
            }
        }
    }

    //XPpotions

    public static void drinkXP_Add (int amount)
    {
        // Activity_DrinkXP has no filter, so every one of them in every active event receives the
        // full amount.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_DrinkXP)
                    {
                        (act as Activity_DrinkXP).add(amount);
                    }
                }
            }
        }
    }

    public static void drinkXP_Add(List<ItemMetaData> _usedXpPotions)
    {
        // Totals the experience of the used potions first: each entry adds its potion's xp times
        // its amount, e.g. 3 potions of xp 100 plus 1 of xp 500 give 800.
        int xpSum = 0;
        Item currItem; 
        for (int i = 0; i < _usedXpPotions.Count; i++)
        {
            // Null entries, IDs missing from the ItemPool and items that are not XpPotion
            // contribute nothing to the sum.
            if (_usedXpPotions[i] != null)
            {
                currItem = Singleton<ItemPool>.Instance.items.Find(item => item.ItemId == _usedXpPotions[i].id);

                if (currItem != null && currItem is XpPotion)
                {
                    xpSum += ((XpPotion)currItem).xp * _usedXpPotions[i].amount;
                }
            }
        }

        // The total is added once to each Activity_DrinkXP, as in the int overload; an empty list
        // adds 0.
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_DrinkXP)
                    {
                        (act as Activity_DrinkXP).add(xpSum);
                    }
                }
            }
        }
    }

    public static void drinkXP_SetAll(int amount)
    {
        foreach (EventActivity e in Singleton<ActivityPool>.Instance.activities)
        {
            if (e.isEventActive)
            {
                foreach (Activity act in e.activities)
                {
                    if (act is Activity_DrinkXP)
                    {
                        (act as Activity_DrinkXP).set(amount);
                    }
                }
            }
        }
    }
}

/// <summary>
/// Base activity class for passive rewards/bonuses, has functions to return formatted strings for displays
/// </summary>
[System.Serializable]
public class Activity_PassiveBonus : Activity
{

    /// <summary>
    /// The base returns an empty list of display lines; the bonus subclasses produce one line per
    /// configured bonus.
    /// </summary>
    public virtual List<string> bonusList()
    {
        return new List<string>();
    }

    /// <summary>
    /// The base returns null rather than an empty list, so callers must handle null when an
    /// activity has no override.
    /// </summary>
    public virtual List<Sprite> bonusSprite()
    {
        return null;
    }
}

/// <summary>
/// Base activity class for actions that reward players after meeting the condition. Lists and manages rewards and formatting
/// </summary>
[System.Serializable]
public class Activity_PlayerAction : Activity
{
    /// <summary>
    /// Progress toward the tiers in myRewards; a tier counts as reached once currentAmount is at
    /// least its neededAmount.
    /// </summary>
    public int currentAmount =0;

    /// <summary>
    /// Ordered tiers; a tier's position in this list is the number recorded in ClaimedRewards when
    /// it is claimed.
    /// </summary>
    public List<tieredActivityReward> myRewards = new List<tieredActivityReward>();

    /// <summary>
    /// Indexes into myRewards of tiers already claimed. loadPlayerActivityData assigns the save
    /// entry's list here, and the ActivityMetaData constructor takes this list, so the activity and
    /// its save entry share one List object.
    /// </summary>
    private List<int> claimedRewards = new List<int>();
    public List<int> ClaimedRewards{
        get { return claimedRewards; }
        set { claimedRewards = value; }
    }

    /// <summary>
    /// Empty by default; Activity_Quest overrides it with its joined condition lines.
    /// </summary>
    public virtual string formatTiers()
    {
        return string.Empty;
    }
    public virtual string formatTitle()
    {
        return string.Empty;
    }

}

[System.Serializable]
public class Activity_AttributeBonus : Activity_PassiveBonus
{
    /// <summary>
    /// Each entry is a fractional bonus for one attribute. totalCharacterAttributeBonus sums
    /// myValue across active events, and the character gets 1 plus that sum as a multiplier.
    /// </summary>
    public List<Activity_AttrValue> bonuses = new List<Activity_AttrValue>();


    [System.Serializable]
    public class Activity_AttrValue
    {
        public CharacterAttributeName myAttribute;
        /// <summary>
        /// Stored as the increase over 1, e.g. 0.25 means x1.25.
        /// </summary>
        public float myValue;

        public Activity_AttrValue() { }

        public Activity_AttrValue(CharacterAttributeName attr, float value)
        {
            myAttribute = attr;
            myValue = value;
        }
    }

    public override List<string> bonusList()
    {
        List<string> retList = new List<string>();

        foreach (Activity_AttrValue av in bonuses)
        {
            // Shows the multiplier as 1 plus the bonus: a myValue of 0.5 becomes x1.5, followed by
            // the text stored under the attribute's lowercased enum name.
            retList.Add(string.Format("x{0} {1}", (av.myValue + 1), Singleton<TextDatabase>.Instance.uielementDict[av.myAttribute.ToString().ToLower()]));
        }

        return retList;
    }

    public override List<Sprite> bonusSprite()
    {
        List<Sprite> retList = new List<Sprite>();

        // Without the overlay or its event panel, the list comes back empty rather than null, so
        // the icon count can then differ from the count in bonusList.
        if (SingleInstance<UI_CanvasOverlay>.Instance != null &&
            SingleInstance<UI_CanvasOverlay>.Instance.EventPanel != null)
        {
            foreach (Activity_AttrValue av in bonuses)
            {
                retList.Add(SingleInstance<UI_CanvasOverlay>.Instance.EventPanel.getSprite(av.myAttribute));
            }     
        }

        return retList;
    }
}

[System.Serializable]
public class Activity_AttributeGlobalBonus : Activity_PassiveBonus
{
    /// <summary>
    /// Summed per multiplier type by totalGlobalMultiplierBonus; as with attribute bonuses,
    /// myMultiplier is the increase over 1.
    /// </summary>
    public List<Activity_GlobalValue> bonuses = new List<Activity_GlobalValue>();

    [System.Serializable]
    public class Activity_GlobalValue
    {
        public globalMultiplier myMultiplierType;
        public float myMultiplier;

        public Activity_GlobalValue() { }

        public Activity_GlobalValue(globalMultiplier mult, float value)
        {
            myMultiplierType = mult;
            myMultiplier = value;
        }
    }
    public override List<string> bonusList()
    {
        List<string> retList = new List<string>();

        foreach (Activity_GlobalValue av in bonuses)
        {
            // The text key is ea_globalbonus_ plus the enum name in its original case, unlike the
            // lowercased keys used for attribute bonuses.
            retList.Add(string.Format("x{0} {1}", (av.myMultiplier + 1), Singleton<TextDatabase>.Instance.uielementDict["ea_globalbonus_"+av.myMultiplierType.ToString()]));
        }

        return retList;
    }

    public override List<Sprite> bonusSprite()
    {
        List<Sprite> retList = new List<Sprite>();

        if (SingleInstance<UI_CanvasOverlay>.Instance != null &&
            SingleInstance<UI_CanvasOverlay>.Instance.EventPanel != null)
        {
            foreach (Activity_GlobalValue av in bonuses)
            {
                retList.Add(SingleInstance<UI_CanvasOverlay>.Instance.EventPanel.getSprite(av.myMultiplierType));
            }
        }

        return retList;
    }
}

[System.Serializable]
public class Activity_Progress : Activity_PlayerAction
{
    /// <summary>
    /// Each value selects one way that updateProgress derives currentAmount; the add and set
    /// reporters affect only activities whose myType matches.
    /// </summary>
    public enum progressType
    {
        level,
        starCount,
        heroCount, //current
        highestHeroLevel,
        highestHeroTier,
        powerupCount, //current
        highestPowerupLevel,
        highestPowerupTier,
        login,//current,
        specificHeroLevel,
        changeNickname,
        levelStarCount,
        sequentialLevelTriStarCount,

        facebookShareCount,
        eventLeaderboard,
        accountRegistration
    }

    public progressType myType;

    // Additional Params
    public string param0;

    // Update!
    public void updateProgress()
    {
        // Recomputes currentAmount from current state, replacing anything accumulated by add or
        // set for the same activity.
        switch (myType)
        {
            case progressType.level:
                // Counts finished levels with an ID below 200, e.g. finished levels 1, 2 and 205
                // give 2.
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(lppd => lppd.st == LevelStatus.hasFinished && lppd.id < 200).Count;
                break;
            case progressType.levelStarCount:
                // Counts level entries whose n field equals 3, whatever the level ID.
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(lppd => lppd.n == 3).Count;
                break;
            case progressType.sequentialLevelTriStarCount:
                // Same count limited to level IDs up to the first tier's neededAmount, so
                // myRewards needs at least one tier. With neededAmount 10, entries at 3, 7 and 12
                // with n of 3 give 2.
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(lppd => lppd.n == 3 && lppd.id <= myRewards[0].neededAmount).Count;
                break;
            case progressType.starCount:
                int totalStarCount = 0;
                foreach (LevelPointProgressData lppd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList)
                {
                    // Sums the n, e and c fields of every level entry, e.g. entries (3,1,0) and
                    // (2,0,0) give 6.
                    totalStarCount += lppd.n + lppd.e + lppd.c;
                }
                currentAmount = totalStarCount;
                break;

            case progressType.heroCount:
                // The count comes from the save's hero metadata, while the hero level cases below
                // read the live hero inventory.
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heros.Count;
                break;
            case progressType.specificHeroLevel:
                int heroToFind;
                // A missing or non-numeric param0 falls back to hero ID 0.
                if (!int.TryParse(param0, out heroToFind))
                {
                    heroToFind = 0;
                }
                currentAmount = 0;
                // If no hero has the ID, the result stays 0; if several do, the last one's level
                // wins.
                foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                {
                    if (heroToFind == hero.ID)
                    {
                        currentAmount = hero.Level;
                    }
                }
                break;
            case progressType.highestHeroLevel:
                int hhl = 0;
                // The maximum starts at 0, so an empty inventory gives 0.
                foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                {
                    if (hero.Level > hhl)
                    {
                        hhl = hero.Level;
                    }
                }
                currentAmount = hhl;
                break;
            case progressType.highestHeroTier:
                int ht = 0;
                // Tiers come from the save's hero metadata; with no heroes the result is 0.
                foreach (HeroMetaData hmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heros)
                {
                    if (hmd.tier > ht) 
                        {  
                            ht = hmd.tier; 
                        }
                }

                currentAmount = ht;
                break;
            
            case progressType.powerupCount:
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count;
                break;
            case progressType.highestPowerupLevel:
                int hpl = 0;
                foreach (PowerupMetaData pmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
                {
                    if (pmd.level > hpl)
                    {
                        hpl = pmd.level;
                    }
                }

                currentAmount = hpl;
                break;

            case progressType.highestPowerupTier:
                // Highest tier over the saved powerups, 0 when there are none.
                int pt = 0;
                foreach (PowerupMetaData pmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
                {
                    if (pmd.tier > pt)
                    {
                        pt = pmd.tier;
                    }
                }
                currentAmount = pt;
                break;

            case progressType.login:
                // login, changeNickname and facebookShareCount read counters kept in the save's
                // basic data.
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.totalLoginDays;
                break;
            case progressType.changeNickname:
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.changedNameAmount;
                break;
            case progressType.facebookShareCount:
                currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.facebookShareCount;
                break;
            case progressType.eventLeaderboard:
                // Read from the PlayFabManager singleton rather than from the save.
                currentAmount = Singleton<PlayFabManager>.Instance.EventLeaderboardScore;
                break;
            case progressType.accountRegistration:
                // Gives 1 once a non-empty saved username exists, and 0 otherwise, including when
                // any object in the chain is null.
                if (Singleton<GlobalGameController>.Instance != null && Singleton<GlobalGameController>.Instance.CurrentPlayer != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo != null && !string.IsNullOrEmpty(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedUsername))
                {
                    currentAmount = 1;
                }
                else
                {
                    currentAmount = 0;
                }
                break;
        }
    }

    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        // The title is looked up under ea_progress_ plus the enum name; unlike the consume, XP,
        // collection and costume titles, no catch surrounds this lookup.
        return Singleton<TextDatabase>.Instance.uielementDict["ea_progress_"+myType.ToString()];
    }

    // progression checker
    public void add(progressType type, int value)
    {
        // Ignored unless type matches myType; values are added without bounds.
        if (myType == type)
        {
            currentAmount += value;
        }
    }
    public void set(progressType type, int value)
    {
        if (myType == type)
        {
            currentAmount = value;
        }
    }
}

[System.Serializable]
public class Activity_Consume : Activity_PlayerAction
{
    public ItemType item;

    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        // Any exception from the lookup, such as a missing key, yields an empty title.
        try
        {
            string formattedString = Singleton<TextDatabase>.Instance.uielementDict["ea_consume_" + item.ToString()];
            return formattedString;
        } catch( Exception ex)
        {
            return string.Empty;
        }
    }

    // consume event checker
    public void add(ItemType type, int value)
    {
        // Only calls for this activity's own ItemType change its amount.
        if (item == type)
        {
            currentAmount += value;
        }
    }
    public void set(ItemType type, int value)
    {
        if (item == type)
        {
            currentAmount = value;
        }
    }
    
}

[System.Serializable]
public class Activity_DrinkXP : Activity_PlayerAction
{
    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        try
        {
            string formattedString = Singleton<TextDatabase>.Instance.uielementDict["ea_drinkXP"];
            return formattedString;
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    // XP potion event checker
    public void add(int value)
    {
        // This class has no updateProgress, so its amount changes only through add, set and the
        // copy from the save.
        currentAmount += value;
    }
    public void set(int value)
    {
        currentAmount = value;
    }

}


[System.Serializable]
public class Activity_Collection : Activity_PlayerAction
{
    public ItemType item;

    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        try
        {
            // The ea_collect_ prefix keeps collection titles apart from consume titles for the
            // same ItemType.
            string formattedString = Singleton<TextDatabase>.Instance.uielementDict["ea_collect_" + item.ToString()];
            return formattedString;
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    // collection event checker
    public void add(ItemType type, int value)
    {
        if (item == type)
        {
            currentAmount += value;
        }
    }
    public void set(ItemType type, int value)
    {
        if (item == type)
        {
            currentAmount = value;
        }
    }

}

[System.Serializable]
public class Activity_Collection_Costume : Activity_PlayerAction
{
    public string costumeID;

    List<Costume> costumeList = new List<Costume>();

    public void updateProgress()
    {
        // Progress is binary: 1 when the item with this ID is in the ItemPool and unlocked, and 0
        // when it is locked or absent.
        int pos = Singleton<ItemPool>.Instance.items.FindIndex(i => i.ItemId == costumeID);
        if (pos >= 0)
        {
            if ((Singleton<ItemPool>.Instance.items[pos] as Costume).IsUnlocked)
            {
                currentAmount = 1;
            }
            else
            {
                currentAmount = 0;
            }
        }
        else
        {
            currentAmount = 0;
        }
    }
    public override string formatTiers()
    {
        string formattedString = string.Empty;
        return formattedString;
    }

    public override string formatTitle()
    {
        try
        {
            // Fills the ea_collectCostumeTier template with the costume's display name, stored
            // under its ID plus _n; any failure gives an empty title.
            string formattedString = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_collectCostumeTier,
                Singleton<TextDatabase>.Instance.uielementDict[costumeID + "_n"]);
            return formattedString;
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    // costume event checker
    public void add(string _costumeID, int value)
    {
        // Ignored unless the reported ID equals this activity's costumeID.
        if (_costumeID == costumeID)
        {
            currentAmount += value;
        }
    }
    public void set(string _costumeID, int value)
    {
        if (_costumeID == costumeID)
        {
            currentAmount = value;
        }
    }

}

[System.Serializable]
public class Activity_Quest : Activity_PlayerAction
{
    public Quest myQuest;

    public override string formatTiers()
    {
        string formattedString = string.Empty;
        // Joins the quest's condition lines with newlines and leaves no newline after the last
        // one, so lines A and B give A, a newline, then B.
        List<string> lstConditions = myQuest.getFormatConditions(false);
        foreach (string s in lstConditions)
        {
            if (s != lstConditions[lstConditions.Count - 1])
            {
                formattedString += s + "\n";
            }
            else
                formattedString += s;
        }

        return formattedString;
    }

    public override string formatTitle()
    {
        // The title is the quest's primary condition text.
        return myQuest.getFormatPrimaryCondition();
    }

    public void updateProgress()
    {
        // Reads progress from the quest itself; loadPlayerActivityData first pushes the saved
        // amount into the quest with setProgressInteger.
        currentAmount = myQuest.getProgressInteger();
    }
}

[System.Serializable]
public class tieredActivityReward
{
    /// <summary>
    /// The threshold that currentAmount must reach before this tier can be claimed.
    /// </summary>
    public int neededAmount;
    public List<Reward> myRewards = new List<Reward>();
}

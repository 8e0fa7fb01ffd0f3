using UnityEngine;
using System;
using ZombieRollerz;
using System.Xml.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class ResearchData
{
    public researchType rType;
    public researchGroupType rgType;
    public bool isAvailable;
    public int goldCostPerUpgrade;
    public string id;
    public string generalName;
    public string generalDescription;
    public string generalCondition;

    public string iconPath;
    public string prefabPath;

    // upgradeable research:
    public ConditionUpgrade[] upgradeList;

    // sprite control:
    public float scale = 1f;
    /// <summary>
    /// Serialized as &lt;ModelOffset&gt;&lt;value&gt;…&lt;/value&gt;&lt;/ModelOffset&gt;. The
    /// capacity of 3 adds no elements, so the list starts empty.
    /// </summary>
    [XmlArray("ModelOffset")]
    [XmlArrayItem("value")]
    public List<float> modelOffsetXYZ = new List<float>(3);

    /// <summary>
    /// The indexer throws KeyNotFoundException when the text key is missing, unlike
    /// ConditionUpgrade.getDescription.
    /// </summary>
    public string getName()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchName_" + id];
    }

    public string getDescription()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchDescription_" + id];
    }

    public string getSpecialDescription()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["ResearchSpecialDesc_" + id];
    }

    public string getCondition()
    {
        // generalCondition only decides whether a condition exists. The text itself comes from the
        // text database.
        if (!string.IsNullOrEmpty(generalCondition))
        {
            return Singleton<TextDatabase>.Instance.uielementDict["ResearchCondition_" + id];
        }
        else
        {
            return string.Empty;
        }
    }
}

[System.Serializable]
public class ConditionUpgrade
{
    public int needed;
    public upgradeType paramEnum;   // enum deciding handling method: 
    // enemy = multiply for all enemies found in this area reset stats to zero next round
    // zombie = multiply for zombie reset stats to zero next round
    // general = give bonus every round
    public string paramValue;   // value for upgradeType 
    // current value supported:
    // DDIdle            : BonusScore

    // Vs Zombie:
    // BonusScore        : bonus score sparks
    // BonusHeadHitScore : bonus score headhit sparks

    // Vs Any Enemy
    // BonusCoin         : coin spark
    // BonusTicket       : ticket spark
    // BonusClearLevel   : clear level spark
    // BonusVitality     : vitality
    // BonusStageLevel   : bonus stage level
    // BonusPotion       : bonus potion chance

    public string name;
    public string description;

    public string getDescription()
    {
        string description = string.Empty;
        // TryGetValue leaves description null on a miss, which falls through to the empty result.
        // name is a text key.
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(name, out description);

        if (!string.IsNullOrEmpty(description))
        {
           // The looked-up text is a format string, and {0} is replaced by paramValue.
           return string.Format(description, paramValue.ToString());
        }
        else
        {
            return string.Empty;
        }
    }
}

/*
 * Tracks a research's collected amount and level against its ConditionUpgrade thresholds.
 * increaseAmount only gathers and flags readiness, while upgradeAmount also levels up.
 */
using UnityEngine;
using System;
using ZombieRollerz;
using System.Xml.Serialization;

[System.Serializable]
public class researchMetaData
{
    public researchType rType;
    public int cardLevel = 0; //fix card level to 0
    public int rAmount = 0;
    public bool canUpgrade = false;
    public bool isNew = true;

    public int neededAmount(ConditionUpgrade[] upgradeList)
    {
        // Returns the threshold for the next level, or 0 once every level is reached.
        if (cardLevel < upgradeList.Length)
        {
            return upgradeList[cardLevel].needed;
        }

        return 0;

    }
    public int prevNeededAmount(ConditionUpgrade[] upgradeList)
    {
        // At level 0 there is no earlier threshold, so 0 is returned.
        if (cardLevel > 0)
        {
            return upgradeList[cardLevel - 1].needed;
        }

        return 0;
    }

    public void upgradeAmount(int amount, ConditionUpgrade[] upgradeList)
    {
        if (upgradeList == null)
            return;

        // Researches that are not available ignore added amounts.
        if (Singleton<ResearchPool>.Instance.researchDictionary[rType].isAvailable == false)
        {
            return;
        }

        rAmount += amount;

        if (cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed)
        {
            cardLevel++;

            // With thresholds 10 and 20 and an rAmount of 25, one call raises level 0 to 1 and
            // sets canUpgrade, since 25 already meets 20.
            if (cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed)
            {
                canUpgrade = true;
            }
            else
            {
                canUpgrade = false;
            }
        }
    }

    public void increaseAmount(int amount, ConditionUpgrade[] upgradeList)
    {
        if (upgradeList == null)
            return;

        if (Singleton<ResearchPool>.Instance.researchDictionary[rType].isAvailable == false)
        {
            return;
        }

        // Amounts are not gathered until the player has the gallery key. This method only ever
        // sets canUpgrade to true.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey == false)
        {
            return;
        }

        rAmount += amount;

        if (cardLevel < upgradeList.Length && rAmount >= upgradeList[cardLevel].needed)
        {
            canUpgrade = true;
        }
    }
}

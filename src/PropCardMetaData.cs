/*
 * Tracks how many copies of a card are owned and raises its level when the next threshold is
 * reached.
 */
using UnityEngine;
using System;
using ZombieRollerz;
using System.Xml.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class PropCardMetaData
{
    public int currentAmount = 0;
    public int cardLevel = 0; //fix card level to 0
    public bool isNew = false;

    public void increaseAmount(int amount, List<int> upgradeList)
    {
        if (upgradeList == null)
            return;

        currentAmount += amount;

        // At most one level per call: with thresholds [10, 30], adding 40 at level 0 reaches only
        // level 1.
        if (cardLevel < upgradeList.Count && currentAmount >= upgradeList[cardLevel])
        {
            cardLevel++;
            isNew = true;
        }
    }
}

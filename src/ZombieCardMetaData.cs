/*
 * Holds the saved progress of one zombie card at one tier: its kill total, card level and flags.
 * Each helper takes the tier's killsPerUpgrade list, where entry i is the cumulative kill total
 * needed to go from level i to level i+1, and the list's length is the maximum level. Kill
 * counting only sets canUpgrade, while upgradeCount is what raises cardLevel.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ZombieCardMetaData
{
	public string zombieName;
	public int zombieTier;
	public int zombieKills;
	public int cardLevel;
	public bool isBoss;
	public bool isNew;

	public bool canUpgrade;

	public ZombieCardMetaData()
	{
		zombieName = string.Empty;
		zombieTier = 0;
		zombieKills = 0;
		cardLevel = 0;
		isNew = true;
		canUpgrade = false;
	}
	/// <summary>
	/// Kills and level keep their default of 0, and canUpgrade stays false.
	/// </summary>
	public ZombieCardMetaData(string name, int tier, bool boss)
	{
		zombieName = name;
		zombieTier = tier;
		isBoss = boss;
		isNew = true;
	}

	/// <summary>
	/// Returns the threshold for the next level: with [10, 25, 50] and level 1 it returns 25, and
	/// at level 3 it returns 0.
	/// </summary>
	public int neededAmount(List<int> upgradeList)
	{
		//if it can still be upgraded
		if (cardLevel < upgradeList.Count)
		{
			return upgradeList[cardLevel];
		}
		return 0;
	}

	/// <summary>
	/// Returns the threshold already passed, or 0 at level 0, which serves as the baseline for
	/// progress within a level.
	/// </summary>
	public int prevNeededAmount(List<int> upgradeList)
	{
		//if it was just upgraded
		if (cardLevel > 0)
		{
			return upgradeList[cardLevel - 1];
		}
		return 0;
	}

	/// <summary>
	/// Adds kills and sets canUpgrade once the next threshold is reached, but never clears it or
	/// raises the level. It does nothing for a null list or before the gallery key is earned.
	/// </summary>
	public void increaseKillCount(int amount, List<int> upgradeList)
	{
		//if its null, the the zombie is new
		//also do not upgrade if the tutorial has not been completed
		if (upgradeList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey == false) return;

		zombieKills += amount;

		//if it can be upgraded
		if (cardLevel < upgradeList.Count && zombieKills >= upgradeList[cardLevel])
		{
			canUpgrade = true;
		}
	}

	/// <summary>
	/// Overwrites the kill total under the same guards as increaseKillCount.
	/// </summary>
	public void setKillCount(int amount, List<int> upgradeList)
	{
		//if its null, the the zombie is new
		//also do not upgrade if the tutorial has not been completed
		if (upgradeList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey == false) return;

		zombieKills = amount;

		//if it can still be upgraded
		if (cardLevel < upgradeList.Count && zombieKills >= upgradeList[cardLevel])
		{
			canUpgrade = true;
		}
	}

	/// <summary>
	/// Raises the level by at most one per call and then recomputes canUpgrade for the following
	/// level. With [10, 25, 50], level 0 and 30 kills, it reaches level 1 with canUpgrade true.
	/// Unlike the kill setters, it does not check the tutorial.
	/// </summary>
	public void upgradeCount(int amount, List<int> upgradeList)
	{
		//if its null, the the zombie is new
		if (upgradeList == null) return;

		zombieKills += amount;

		//if it can still be upgraded
		if (cardLevel < upgradeList.Count && zombieKills >= upgradeList[cardLevel])
		{
			cardLevel++;

			//if it can still be upgraded
			if (cardLevel < upgradeList.Count && zombieKills >= upgradeList[cardLevel])
			{
				canUpgrade = true;
			}
			else
			{
				canUpgrade = false;
			}
		}
	}


	/// <summary>
	/// Orders cards by name and then by tier, in the form a Comparison for List.Sort expects;
	/// string.CompareTo is culture-sensitive.
	/// </summary>
	public static int CompareTo(ZombieCardMetaData zcmd1, ZombieCardMetaData zcmd2)
	{
		if (zcmd1.zombieName.CompareTo(zcmd2.zombieName) == 0)
		{
			if (zcmd1.zombieTier.CompareTo(zcmd2.zombieTier) == 0)
			{
				return 0;
			}
			else
			{
				return zcmd1.zombieTier.CompareTo(zcmd2.zombieTier);
			}
		}
		else
		{
			return zcmd1.zombieName.CompareTo(zcmd2.zombieName);
		}
	}



}

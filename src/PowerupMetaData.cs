/*
 * Stores the saved state of one powerup: its genre, investment, tier and level, both starting at
 * 1, and a new-item flag.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class PowerupMetaData
{
	public PowerUp.Genre	genre;
	public int 				investment;

	public int				tier = 1;
	public int				level = 1;

	public bool				isNew = true;

	public PowerupMetaData()
	{

	}

	public PowerupMetaData(PowerUp.Genre Genre)
	{
		genre = Genre;
	}

	public PowerupMetaData(PowerUp.Genre Genre, int Tier, int Level)
	{
		genre = Genre;
		level = Level;
		tier = Tier;
	}

	/// <summary>
	/// Returns false above tier 4, when no stone exists for the genre and tier, or when the player
	/// holds fewer stones than totalStonesNeededToNextLevel requires. Otherwise it returns true
	/// only while the tier is at most the powerup's maxTier: with maxTier 3, tier 3 passes and tier
	/// 4 fails.
	/// </summary>
	public bool canBeUpgraded()
	{
		//special case for stones, they can't be upgraded past their max tier
		if(tier > 4)
		{
			return false;
		}

		PowerupStone stone = PowerupStone.getStone(this.genre, this.tier);

		if (stone == null) return false;

		int stoneAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId);

		int amountNeeded = PowerupStone.totalStonesNeededToNextLevel(tier);

		//if the player has enough stones
		if (stoneAmount >= amountNeeded)
		{
			//if the powerup is not at its maximum tier
			if(tier < Singleton<PowerupPool>.Instance.getPowerup(genre).maxTier +1)
			{
				return true;
			}
		}
		return false;
	}


}

/*
 * Decides and spawns pickups when a ball hits an object or when it dies. Each list entry gives one
 * pickup genre a chance and an amount spread. CalculateDropItem walks a list in order, adjusts
 * each chance by game state and stops at the first entry that succeeds. DropItem then rolls the
 * amount, charges the battle's gold or gem budget and spawns the pickup from the pool. Rolls made
 * on hit have their coin and gem chances cut once those budgets run out, rolls made on death do
 * not, and a fixed specified entry can replace either list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[System.Serializable]
public struct DropItemInfo
{
    public DropItemGenre genre;
    public float dropRate;
    public int dropAmount;
    /// <summary>
    /// Fractional spread around dropAmount; 0.2 lets the amount range from 80% to 120% of it before
    /// multipliers.
    /// </summary>
    public float dropAmountDiff;
    public GameObject prefab;

    public DropItemInfo(DropItemGenre _genre, float _rate, int _amount, float _diff = 0f)
    {
        genre = _genre;
        dropRate = _rate;
        dropAmount = _amount;
        dropAmountDiff = _diff;
        prefab = null;
    }

	/// <summary>
	/// Keeps a prefab that is already set and takes the source's prefab only when this one has
	/// none.
	/// </summary>
	public void CopyFrom(DropItemInfo dropItemInfo)
	{
		genre = dropItemInfo.genre;
        dropRate = dropItemInfo.dropRate;
		dropAmount = dropItemInfo.dropAmount;
		dropAmountDiff = dropItemInfo.dropAmountDiff;
        if (prefab == null)
        {
            prefab = dropItemInfo.prefab;
        }
	}
}

public class DropItemLogic : MonoBehaviour, IDropItem, IBallHit
{
    /// <summary>
    /// Player HP at or below this is needed before zombie heart drops can happen at all.
    /// </summary>
    public const int dropHeartHealthThreshold = 50;

    public bool dropItemOnHit = true;
    public List<DropItemInfo> dropItemOnHitList;
    public List<DropItemInfo> dropItemOnDeathList;
    public Vector3 spawnItemPositionOffset = new Vector3(0, 0.5f, 0);
    public bool userHeroEnergyDropRate = true;

    public DropItemInfo specifiedDropItemInfo;
    public bool specifiedDropOnHit;
    public bool specifiedDropOnDeath;

    private bool isZombie;

    public const int dropHeartHitThreshold = 10;
    /// <summary>
    /// Static, so the count of qualifying heart rolls is shared by every instance.
    /// </summary>
    public static int dropHeartHitCount;

    private int lastBallHitFrame;

    private DropItemEventType curDropItemEventType;

    private void Awake()
    {
        // Heart-drop handling and the survival-mode amount multipliers apply only to objects that
        // have a ZombieLogic.
        isZombie = GetComponent<ZombieLogic>() != null;
    }

    protected virtual GameObject CalculateDropItem(List<DropItemInfo> list, bool limitedByMaxDroppableAmount)
    {
        GameObject itemGo = null;

        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        for (var i = 0; i < list.Count; i++)
        {
            
            float dropRate;
            dropRate = list[i].dropRate;
            float rateModifier = 1;
			// Entries with no base chance are skipped; the first entry whose roll succeeds ends
			// the loop, so list order sets priority.
			if (list[i].dropRate > 0)
            {
                if (list[i].genre == DropItemGenre.hp)
                {
                    if (isZombie)
                    {
                        // A zombie's listed heart chance is replaced. It is zero unless the player
                        // is low on HP. It is then forced to 1 once per save as a tutorial help on
                        // levels with id below 8, or on every Nth low-health roll.
                        dropRate = 0;
                        IHealth playerHealth = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHeroHealth;
                        if (playerHealth.CurrentHP <= dropHeartHealthThreshold)
                        {
                            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.cheatHpDrop)
                            {
                                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.cheatHpDrop = true;
                                if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id < 8)
                                {
                                    dropRate = 1;
                                }
                            }
                            else
                            {
                                dropHeartHitCount++;
								// Example: a hero level of 10 gives a factor of 2, so a heart is
								// forced on every 20th roll made while the player is low; levels
								// below 5 keep the factor at 1.
								if (dropHeartHitCount >= dropHeartHitThreshold * Mathf.Max (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Level / 5, 1))
                                {
                                    dropHeartHitCount = 0;
                                    dropRate = 1;
                                }
                            }
                        }
                    }
                }
                else if (list[i].genre == DropItemGenre.energy)
                {
                    // Energy cannot drop until the tutorial flag is set; after that the stage
                    // multiplier applies, overridden to 10 when current plus pending energy is
                    // below the battle threshold.
                    if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy)
                    {
                        rateModifier = 0;
                    }
                    else
                    {
                        rateModifier *= SingleInstance<BattleController>.Instance.CurrentStage.energyDropRateMultiplier;
                        if (player.CurrentEnergy + player.PotentialEnergy < SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold)
                        {
                            rateModifier = 10;
                        }
                    }
                }
                else if (list[i].genre == DropItemGenre.coin)
                {
                    // The coin chance scales with the reward and combo multipliers and falls to a
                    // tenth when a roll on hit finds the gold budget used up.
                    rateModifier *= SingleInstance<BattleController>.Instance.RewardRateMultiplier;
                    rateModifier *= SingleInstance<BattleController>.Instance.comboManager.GoldRateMultiplier;

                    if (limitedByMaxDroppableAmount && SingleInstance<BattleController>.Instance.maxDroppableAmount_gold <= 0)
                    {
                        rateModifier *= 0.1f;
                    }
                }
                else if(list[i].genre == DropItemGenre.diamond)
				{
					// A used-up gem budget stops gems on hit but not on death.
					if (limitedByMaxDroppableAmount && SingleInstance<BattleController>.Instance.maxDroppabelAmount_gem <= 0)
					{
						rateModifier = 0;
					}
				}

                // Example: base 0.2 × modifier 1.5 × global 1 gives 0.3, and a uniform roll of 0.3
                // or less drops the item.
                dropRate *= rateModifier * SingleInstance<BattleController>.Instance.dropRateMultiplier;

                float f = Random.Range(0f, 1f);
                if (f <= dropRate)
                {
                    // drop item
					itemGo = DropItem(list[i]);
                    break;
                }
            }
        }
        return itemGo;
    }

    public GameObject DropItem(DropItemInfo dropItemInfo)
    {
        float amountRateModifier = 1f;
        int extraAmount = 0;
        if (dropItemInfo.genre == DropItemGenre.energy)
        {
            // Energy is refused outright before the tutorial flag is set or when the stage turns
            // energy drops off, even for a specified entry.
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy || SingleInstance<BattleController>.Instance.CurrentStage.energyDropRateMultiplier <= 0)
            {
                return null;
            }
            amountRateModifier = SingleInstance<BattleController>.Instance.energyDropMultiplier;

            // Unlike the chance check, the extra amount looks only at current energy, not pending
            // energy.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy < SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold)
            {
                extraAmount = SingleInstance<BattleController>.Instance.additionalEnergyDropAmountModifier;
            }
        }
        else if(dropItemInfo.genre == DropItemGenre.hp)
        {
            if (isZombie && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
            {
                amountRateModifier = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.survivalModeHpDropRateMultiplier;
            }
        }
        else if(dropItemInfo.genre == DropItemGenre.coin)
        {
            if(isZombie && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
            {
                amountRateModifier = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.survivalModeDroppableCoinAmountMultiplier;
            }
        }

        amountRateModifier *= SingleInstance<BattleController>.Instance.dropAmountMultiplier;

        float amountDiff = dropItemInfo.dropAmountDiff;
        int minAmount = Mathf.RoundToInt(dropItemInfo.dropAmount * (1 - amountDiff));
        // Random.Range with ints excludes the max, hence the +1. Example: dropAmount 10 with
        // spread 0.2 gives 8 to 12, and a multiplier of 1.5 makes that 12 to 18 after truncation.
        int maxAmount = Mathf.RoundToInt(dropItemInfo.dropAmount * (1 + amountDiff)) + 1;
        int amount = (int)(Random.Range(minAmount, maxAmount) *  amountRateModifier + extraAmount);
        // Nothing spawns when the amount is zero or below or no prefab is set, and budgets are
        // charged only after this check.
        if (amount <= 0 || dropItemInfo.prefab == null) { return null; }
        if(dropItemInfo.genre == DropItemGenre.coin)
        {
			// The budget can go below zero; the chance checks look for a value of zero or less.
			SingleInstance<BattleController>.Instance.maxDroppableAmount_gold -= amount;
        }
        else if(dropItemInfo.genre == DropItemGenre.diamond)
        {
			SingleInstance<BattleController>.Instance.maxDroppabelAmount_gem -= amount;
        }
        Vector3 top = ObjectPhysicScale.GetGameObjectPhysicTop(gameObject);
        top += spawnItemPositionOffset;
        // Spawns at the point GetGameObjectPhysicTop returns, raised by the offset, keeping the
        // prefab's own rotation.
        GameObject itemGo = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dropItemInfo.prefab, top, dropItemInfo.prefab.transform.rotation);
        if (itemGo != null)
        {
            // The spawned pickup receives the rolled amount through IDroppable.
            ExecuteEvents.Execute<IDroppable>(itemGo, null, (x, y) => x.OnDrop(amount));
        }
        return itemGo;
    }

    public void SetDropItemInfo(DropItemEventType eventType, DropItemInfo dropItemInfo)
    {
        if (eventType == DropItemEventType.onHit)
        {
            // Every entry with the same genre is overwritten; if none matches, the list stays
            // unchanged and nothing is added.
            for (int i = 0; i < dropItemOnHitList.Count; i++)
            {
                if (dropItemOnHitList[i].genre == dropItemInfo.genre)
                {
                    dropItemOnHitList[i] = dropItemInfo;
                }
            }
        }
        else
        {
            for (int i = 0; i < dropItemOnDeathList.Count; i++)
            {
                if (dropItemOnDeathList[i].genre == dropItemInfo.genre)
                {
                    dropItemOnDeathList[i] = dropItemInfo;
                }
            }
        }
    }

    public GameObject DropItemOnDeath()
    {
        curDropItemEventType = DropItemEventType.onDeath;
        if (specifiedDropOnDeath)
        {
            // A specified entry skips the chance roll and goes straight to the amount roll.
            return DropItem(specifiedDropItemInfo);
        }
        return CalculateDropItem(dropItemOnDeathList, false);
    }

    public GameObject DropItemOnHit()
    {
        curDropItemEventType = DropItemEventType.onHit;
        if (specifiedDropOnHit)
        {
            return DropItem(specifiedDropItemInfo);
        }
        return CalculateDropItem(dropItemOnHitList, true);
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        // Ignores hits within two frames of the last accepted one, which filters repeated contacts
        // from one collision.
        if (!dropItemOnHit || Time.frameCount - lastBallHitFrame <= 2) { return; }
        // The frame is stored before the tag check, so a ball that is not tagged as the player
        // also starts the two-frame window.
        lastBallHitFrame = Time.frameCount;
        if (ball.gameObject.CompareTag(GlobalSettings.tag_player))
        {
            DropItemOnHit();
        }
    }
}

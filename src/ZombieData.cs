/*
 * Serializable zombie definition holding combat stats, element settings, display and prefab names,
 * and per-tier card data. Card lookups pick a tier's entry by its associatedTier value rather than
 * by list position.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ZombieData : CharacterData
{
    public enum ZombieCardType
    {
        GlobalRewardMultiplier,
        ZombieHealthReduction,
        HeroSkillCooldownReduction,
        HeroHealth,
        HeroCritDamage, 
        HeroCritChance,
        HeroEnergyDropChance,
        HeroAttack,
        HeroElement,
        HeroFlatHealth,
        HeroFlatAttack,
        HeroFlatElement
    }

    [System.Serializable]
    public class ZombieCardStructure
    {
        public int associatedTier;
        public string iconPath;
        public ZombieCardType type;
        public int goldPerZombie;
        public List<float> valuePerUpgrade;
        public List<int> killsPerUpgrade;
        public float scale = 1f;
        /// <summary>
        /// Capacity 3 but count 0, so the list starts empty until values are added.
        /// </summary>
        public List<float> modelOffsetXYZ = new List<float>(3);
    }

    public int score;
    public string name;
    public string zombieCardName;
    public string baseDescription;
    public string eliteDescription;
    public string masterDescription;
    public List<ZombieCardStructure> tiers;

	public string icon;
    /// <summary>
    /// The name of the zombie prefab to load for this zombie.
    /// </summary>
    public string prefab;
	public bool isBoss;

    public ElementType Element;
    public bool canChangeElement;

    public float ElementAttack;

    public float Health;

    public float Attack;
    public float Defense;
    public float CritChance;
    public float CritDamageMultiplier;

    public float MovementSpeed;
    public float AttackInterval;
    public float AttackRange;

    public List<CharacterAttributeUpgradeData> upgradeDataList;

    public bool useObjectPool = true;
    public int star = 1;

    public List<ElementType> replacableElements = new List<ElementType>();

    public ZombieData()
    {
        // The defaults leave a placeholder name and prefab with 100 health.
        name = "None";

        prefab = "None";
        icon = "UI_gameplay_heroicon_fire";
        Health = 100;
    }

    public ZombieCardStructure getZombieCardStructure(int tier)
    {
        // Returns null when no entry has this associatedTier.
        return this.tiers.Find(zcs => zcs.associatedTier == tier);
    }

    public List<int> getKillsPerUpgrade(int tier)
    {
        // Falls back to the first entry's kill thresholds when none matches, e.g. tier 5 with only
        // tiers 1 and 2 uses the first entry's list; with no tiers it returns null.
        if (this.tiers.Count > 0)
        {
            ZombieCardStructure zcs = this.tiers.Find(z => z.associatedTier == tier);
            if (zcs != null)
            {
                return zcs.killsPerUpgrade;
            }
            else return this.tiers[0].killsPerUpgrade;
        }

        return null;
    }
}

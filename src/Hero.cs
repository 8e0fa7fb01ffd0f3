/*
 * Models one hero. LoadData builds its attribute map from HeroData, and InitFromMetaData then
 * restores per-player progress from HeroMetaData, so LoadData must run first. Tier, costume id and
 * completed solo levels are read from and written to metaData rather than held in fields. XP sets
 * the Level through a static cumulative curve, and Level plus solo badges grant attribute points
 * that are spent as upgrade levels on the first eight attributes. Four skill slots hold an active,
 * an ultimate and two passives. Rating, evolve costs and the soul-stone health bonus are derived
 * from tier, star, skills, stats and ItemPool items.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using ZombieRollerz;

/// <summary>
/// Slot layout of equippedSkills is fixed by EquipSkill: index 0 active (ball modifier), 1
/// ultimate, 2 and 3 passive.
/// </summary>
public class Hero : Character, ILevelable
{
	/// <summary>
	/// Width of each cost band in GetRequiredSkillPointsForUpgradeAttribute: upgrade levels below 5
	/// cost 1 point and below 10 cost 2.
	/// </summary>
	public const int ap_t2 = 5;
	/// <summary>
	/// Also used as the lowest level band in CurrentToNextLevelXP, above which the square-root
	/// multiplier starts.
	/// </summary>
	public const int ap_t3 = 10;
	/// <summary>
	/// The three BASE_BATTLEPOWER weights are used by Rating and RatingChangeAfterEvolve.
	/// </summary>
	const int BASE_BATTLEPOWER_SKILL = 100;
	const int BASE_BATTLEPOWER_TIER = 50;
	const float BASE_BATTLEPOWER_STAT = 0.7f;

	protected int id;
	protected HeroData baseData;
	public HeroMetaData metaData;

	protected string ballName;

	public int uses;
	public int kills;
	public int skillUses;
	public int deaths;
	public bool didReceiveSkillPointFromBadge;

	/// <summary>
	/// Always four entries once constructed. Entries are written in place by index, so code that
	/// swaps the array must keep the length at 4.
	/// </summary>
	private HeroSkilData[] equippedSkills;
	/// <summary>
	/// Reused two-entry buffer returned by GetPassiveSkills, so each call overwrites what earlier
	/// callers received.
	/// </summary>
	private HeroSkilData[] passiveSkills;

	public bool available = true;

	/// <summary>
	/// Reused HP modifier whose value is rewritten by AddBonusAttributeFromHeroStone.
	/// </summary>
	public PowerupMetaData powerupData = new PowerupMetaData(PowerUp.Genre.none);

	private int curXP;

	Sprite hero_icon;
	Sprite dialo_icon;
	Sprite soloBadge_icon;

	CustomAttribute attr_high_health;
	CustomAttribute attr_high_attack;
	CustomAttribute attr_high_magic;

	CustomAttribute atttribute_Damgae;
	CustomAttribute attribute_ElementAttack;
	CustomAttribute attribute_CritChance;
	CustomAttribute attribute_CritDamage;
	CustomAttribute atttribute_EnergyRefill;

	public string ownerId = string.Empty;

	/// <summary>
	/// Only the name, an empty attribute map and four empty skill slots exist here. Attribute
	/// getters return null until LoadData fills the map.
	/// </summary>
	public Hero(string _name)
	{
		name = _name;
		attributeMap = new Dictionary<CharacterAttributeName, CustomAttribute>();

		equippedSkills = new HeroSkilData[4];
	}
	public HeroSkilData[] Skills
	{
		get
		{
			return equippedSkills;
		}
	}
	/// <summary>
	/// Returns the level of the first slot holding skillId, or 0 when the skill is not equipped.
	/// </summary>
	public int GetrEquippedSkillLevel(string skillId)
	{
		for (int i = 0; i < equippedSkills.Length; i++)
		{
			if (equippedSkills[i].id == skillId)
			{
				return equippedSkills[i].level;
			}
		}
		return 0;
	}

	/// <summary>
	/// First clears skillId from every non-borrowed hero in the current player's inventory, so
	/// among those heroes the skill ends up only here. The genre then overrides the requested slot:
	/// active forces 0 and ultimate forces 1. A passive is clamped into 2..3, so a passive
	/// requested at index 0 lands in slot 2. Other genres keep index as given.
	/// </summary>
	public void EquipSkill(string skillId, SkillMetaData.Genre genre, int index, int level)
	{
		foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
		{
			if (hero.IsBorrowed)
				continue;
			hero.UnequipSkill(skillId);
		}

		if (genre == SkillMetaData.Genre.active)
			index = 0;
		else if (genre == SkillMetaData.Genre.ultimate)
			index = 1;
		else if (genre == SkillMetaData.Genre.passive)
			index = Mathf.Clamp(index, 2, 3);

		Skills[index].id = skillId;
		Skills[index].level = level;
	}
	public void EquipSkill(SkillMetaData metaData, int index, int level)
	{
		EquipSkill(metaData.ID, metaData.SkillGenre, index, level);
	}

	/// <summary>
	/// Only raises levels. A slot holding skillId at level 2 becomes 5 when skillLevel is 5, but
	/// stays 5 when skillLevel is 3.
	/// </summary>
	public void CompareSkillWithEquippedSkills(string skillId, int skillLevel)
	{
		for (int i = 0; i < equippedSkills.Length; i++)
		{
			if (equippedSkills[i].id == skillId && equippedSkills[i].level < skillLevel)
			{
				equippedSkills[i].level = skillLevel;
			}
		}
	}

	/// <summary>
	/// Unequips the skill.
	/// </summary>
	public void UnequipSkill(string skillId)
	{
		// Clears every slot that matches, not just the first. string.Equals also matches when both
		// ids are null.
		for (int i = 0; i < Skills.Length; i++)
		{
			if (string.Equals(skillId, Skills[i].id))
			{
				Skills[i].id = string.Empty;
				Skills[i].level = 0;
			}
		}
	}

	public void UnequipSkill(HeroSkilData skillData)
	{
		for (int i = 0; i < Skills.Length; i++)
		{
			if (string.Equals(skillData.id, Skills[i].id))
			{
				Skills[i].id = string.Empty;
				Skills[i].level = 0;
			}
		}
	}

	/// <summary>
	/// Replaces all four slots with fresh empty entries. When metaData is present, it also resets
	/// its saved skill strings to four nulls.
	/// </summary>
	public void ResetSkill()
	{
		equippedSkills = new HeroSkilData[4];
		if(metaData != null)
		{
			metaData.skills = new string[4];
		}
	}

	public HeroSkilData GetBallModifierSkill()
	{
		// Any exception while reading slot 0 is logged and turned into HeroSkilData.None.
		try
		{
			return Skills[0];
		}
		catch (Exception)
		{
			Debug.LogErrorFormat("Failed to find the skills array of hero {0}", this.id);
			return HeroSkilData.None;
		}
	}
	public HeroSkilData GetUltimateSkill()
	{
		try
		{
			return Skills[1];
		}
		catch (Exception)
		{
			Debug.LogErrorFormat("Failed to find the skills array of hero {0}", this.id);
			return HeroSkilData.None;
		}
	}

	/// <summary>
	/// Copies slots 2 and 3 into the cached buffer on every call. On failure the buffer is returned
	/// with whatever it already held.
	/// </summary>
	public HeroSkilData[] GetPassiveSkills()
	{
		if(passiveSkills == null)
		{
			passiveSkills = new HeroSkilData[2];
		}
		try
		{
			passiveSkills[0] = Skills[2];
			passiveSkills[1] = Skills[3];
			return passiveSkills;
		}
		catch (Exception)
		{
			Debug.LogErrorFormat("Failed to find the skills array of hero {0}", this.id);
			return passiveSkills;
		}
	}

	public static event Action<Hero, int> OnHeroAddXp;
	public static event Action<Hero, int> OnHeroLevelup;
	public static event Action<Hero, int> OnHeroEvolved;

	public int ID
	{
		get
		{
			return id;
		}
	}

	/// <summary>
	/// Gets the hero's Battle Power. 
	/// BP = [Square Root of (Star * SUM(SkillLevel)) * 100] + (Tier * 50) + (AttackAbility + HealthAbility + NecromancyAbility) * 0.7 + HeroCostume
	/// </summary>
	public int Rating
	{
		get
		{
			// Skill levels count only for slots with a non-empty id. Example: levels 3 and 5 in
			// two slots and star 2 give sqrt(8)*sqrt(2)*100 = 400. Tier 1 adds 50. High-level
			// attack 100, health 200 and number 50 add 350*0.7 = 245. The sum is truncated to 695,
			// then costume power is added.
			float skillPower = 0f;

			for (int i = 0; i < equippedSkills.Length; i++)
			{
				// get each skill from skill1 ~ 4
				if (!string.IsNullOrEmpty(equippedSkills[i].id))
				{
					skillPower += equippedSkills[i].level;
				}
			}

			int damage = GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentIntValue;
			int health = GetAttribute(CharacterAttributeName.HighLevelHealth).CurrentIntValue;
			int number = GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentIntValue;

			int costumePower = 0;

			if (!string.IsNullOrEmpty(CostumeId))
			{
				// Finds the equipped costume by item id, and only items of type Costume can match.
				// An unknown id leaves costumePower at 0.
				Costume costumeItem = Singleton<ItemPool>.Instance.items.Find(new Predicate<ZombieRollerz.Item>((ZombieRollerz.Item itm) => {
					return (itm is Costume) && itm.ItemId == CostumeId;
				})) as Costume;

				if (costumeItem != null)
				{
					costumePower = costumeItem.battlePower;
				}
			}

			return (int)(Mathf.Sqrt(skillPower) * Mathf.Sqrt(this.star) * BASE_BATTLEPOWER_SKILL + this.Tier * BASE_BATTLEPOWER_TIER + (damage + health + number) * BASE_BATTLEPOWER_STAT) + costumePower;
		}
	}

	/// <summary>
	/// Estimates the rating gain of the next tier, as if each of the three stats summed in Rating
	/// rose by the difference in cumulative tier bonus. Example at tier 1:
	/// AllBonusBuffFromTier(2)=24 minus AllBonusBuffFromTier(1)=4 gives 20. Times 3 gives 60, times
	/// 0.7 gives 42, and the tier weight adds 50, for 92.
	/// </summary>
	public int RatingChangeAfterEvolve()
	{
		int ratingAfter = AllBonusBuffFromTier(this.Tier + 1);
		int ratingBefore = AllBonusBuffFromTier(this.Tier);
		int ratingDiff = ratingAfter - ratingBefore;
		ratingDiff *= 3;

		int ratingChange = Mathf.RoundToInt(ratingDiff * BASE_BATTLEPOWER_STAT) + BASE_BATTLEPOWER_TIER;
		return ratingChange;
	}

	public bool IsAvailable
	{
		get
		{
			return available;
		}
	}

	/// <summary>
	/// Strips the negative sign that IsBorrowed uses to mark borrowed heroes.
	/// </summary>
	public int AbsoluteID
	{
		get
		{
			return Mathf.Abs(this.id);
		}
	}

	/// <summary>
	/// Stored only in metaData. The setter does nothing while metaData is null, and the getter then
	/// returns an empty string.
	/// </summary>
	public string CostumeId
	{
		get
		{
			if (metaData != null)
			{
				return metaData.costumeId;
			}
			return string.Empty;
		}
		set
		{
			if (metaData != null)
			{
				metaData.costumeId = value;
			}
		}
	}

	public Costume Costume
	{
		get
		{
			// With no costume id set, it adopts the first costume item whose HeroId matches this
			// hero. The type is checked before the cast to Costume.
			if (string.IsNullOrEmpty(CostumeId))
			{
				int idx = Singleton<ItemPool>.Instance.items.FindIndex(new Predicate<ZombieRollerz.Item>((ZombieRollerz.Item itm) => {
					return (itm.Type == ItemType.costume) && (itm as Costume).HeroId == this.id;
				}));

				if (idx > -1)
				{
					CostumeId = Singleton<ItemPool>.Instance.items[idx].ItemId;
				}
			}

			// Returns null when no costume item carries CostumeId.
			int index = Singleton<ItemPool>.Instance.items.FindIndex(new Predicate<ZombieRollerz.Item>((ZombieRollerz.Item itm) => {
				return itm.Type == ItemType.costume && itm.ItemId == CostumeId;
			}));

			if (index > -1)
			{
				return Singleton<ItemPool>.Instance.items[index] as Costume;
			}
			return null;
		}
	}

	public int CostumeNoticeDots
	{
		get
		{
			// Counts costumes for this hero that are still locked and whose unlock condition is
			// met. Costumes whose condition is Condition_AlwaysSuccess are excluded.
			int count = 0;
			foreach (Costume costume in Singleton<ItemPool>.Instance.CostumeList)
			{
				if (((costume.HeroId == this.ID) && !costume.IsUnlocked) && costume.condition.MeetCondition() && !(costume.condition is Condition_AlwaysSuccess))
				{
					count++;
				}
			}
			return count;
		}
	}

	public HeroData BaseData
	{
		get
		{
			return this.baseData;
		}
	}
	public string BallName
	{
		get
		{
			// While Halloween is active, every hero reports the "halloween" ball regardless of the
			// stored name.
			string result = ballName;
			if (Halloween.IsActivated)
			{
				result = "halloween";
			}
			return result;
		}
		set
		{
			this.ballName = value;
		}
	}

	/// <summary>
	/// Gets the prefab.
	/// </summary>
	/// <returns>The prefab.</returns>
	public override GameObject GetPrefab()
	{
		return Resources.Load(baseData.prefab) as GameObject;
	}

	public override Sprite Icon
	{
		get
		{
			// Loaded from Resources under "Sprites/" on first access and cached. ClearIcon drops
			// the cache so the next access reloads.
			if (hero_icon != null)
			{
				return hero_icon;
			}
			hero_icon = Resources.Load<Sprite>("Sprites/" + baseData.icon);
			return hero_icon;
		}
	}
	public virtual Sprite DialogIcon
	{
		get
		{
			if (dialo_icon != null)
			{
				return dialo_icon;
			}
			dialo_icon = Resources.Load<Sprite>("Sprites/" + baseData.dialog_icon);
			return dialo_icon;
		}
	}
	public Sprite BallIcon
	{
		get
		{
			return null;
		}
	}
	public Sprite SkillIcon
	{
		get
		{
			return null;
		}
	}
	public Sprite PassiveIcon
	{
		get
		{
			return null;
		}
	}
	public Sprite SoloBadgeIcon
	{
		get
		{
			if (soloBadge_icon == null)
				soloBadge_icon = Resources.Load<Sprite>("Sprites/" + baseData.soloBadgeIcon);
			return soloBadge_icon;
		}
	}

	/// <summary>
	/// Clears the icon.
	/// </summary>
	public void ClearIcon()
	{
		// Unloads each cached sprite and nulls the fields, so the icon getters reload on their
		// next access.
		if (hero_icon != null)
		{
			Resources.UnloadAsset(hero_icon);
		}
		if (dialo_icon != null)
		{
			Resources.UnloadAsset(dialo_icon);
		}
		if(soloBadge_icon != null)
		{
			Resources.UnloadAsset(soloBadge_icon);
		}
		hero_icon = null;
		dialo_icon = null;
		soloBadge_icon = null;
	}

	/// <summary>
	/// Clone this hero.
	/// </summary>
	public Hero Clone()
	{
		// Only base data and availability are carried over. metaData, XP, counters and skills are
		// not, so the clone reads tier 0 and has empty skill slots.
		Hero hero = new Hero(this.name);
		hero.LoadData(this.baseData);
		hero.available = this.available;

		return hero;
	}

	public bool IsBorrowed
	{
		get
		{
			// Borrowed heroes are marked by a negative id. They are skipped by EquipSkill and get
			// no soul-stone bonus.
			return id < 0;
		}
	}

	public CustomAttribute Attribute_HighLevelHealth
	{
		get
		{
			// The lookup is cached only once it returns non-null, so reading this before LoadData
			// retries later instead of caching null.
			if (attr_high_health == null)
			{
				attr_high_health = GetAttribute(CharacterAttributeName.HighLevelHealth);
			}
			return attr_high_health;
		}
	}
	public CustomAttribute Attribute_HighLevelAttack
	{
		get
		{
			if (attr_high_attack == null)
			{
				attr_high_attack = GetAttribute(CharacterAttributeName.HighLevelAttack);
			}
			return attr_high_attack;
		}
	}
	public CustomAttribute Attribute_HighLevelMagic
	{
		get
		{
			if (attr_high_magic == null)
			{
				// The "magic" stat is stored under HighLevelNumber.
				attr_high_magic = GetAttribute(CharacterAttributeName.HighLevelNumber);
			}
			return attr_high_magic;
		}
	}

	public CustomAttribute Attribute_Damage
	{
		get
		{
			if (atttribute_Damgae == null)
			{
				atttribute_Damgae = GetAttribute(CharacterAttributeName.Attack);
			}
			return atttribute_Damgae;
		}
	}
	public CustomAttribute Attribute_ElementDamage
	{
		get
		{
			if (attribute_ElementAttack == null)
			{
				attribute_ElementAttack = GetAttribute(CharacterAttributeName.ElementAttack);
			}
			return attribute_ElementAttack;
		}
	}
	public CustomAttribute Attribute_CritChance
	{
		get
		{
			if (attribute_CritChance == null)
			{
				attribute_CritChance = GetAttribute(CharacterAttributeName.CritChance);
			}
			return attribute_CritChance;
		}
	}
	public CustomAttribute Attribute_CritDamage
	{
		get
		{
			if (attribute_CritDamage == null)
			{
				attribute_CritDamage = GetAttribute(CharacterAttributeName.CritDamage);
			}
			return attribute_CritDamage;
		}
	}
	public CustomAttribute Attribute_EnergyRefill
	{
		get
		{
			if (atttribute_EnergyRefill == null)
			{
				atttribute_EnergyRefill = GetAttribute(CharacterAttributeName.EnergyRefillSpeed);
			}
			return atttribute_EnergyRefill;
		}
	}
	public int AttributePoints
	{
		get
		{
			// One point per level above 1, plus one per full group of finished solo levels.
			// Example: level 10 with 7 badges and a setting of 3 gives 9 + 2 = 11.
			int points = this.Level - 1;
			int attributePointsFromSoloBadge = Mathf.FloorToInt((float)this.FinishedSoloLevelAmount / Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT);
			points += attributePointsFromSoloBadge;
			return points;
		}
	}

	public int NewAttributePoints
	{
		get
		{
			return 1;
		}
	}

	/// <summary>
	/// Get the amount of skillpoints has used.
	/// </summary>
	public int UsedAttributePoints
	{
		get
		{
			// Sums the cost of every upgrade on attribute ids 0 through 7. Those keys must exist
			// in attributeMap, so LoadData must have run or the indexer throws.
			int points = 0;

			for (int i=0; i<8; i++)
			{
				CharacterAttributeName atrName = (CharacterAttributeName)i;
				CustomAttribute atr = attributeMap[atrName];
				int costPoints = GetTotalSkillPointsOnAttribute (atrName, atr);
				points += costPoints;
			}
			return points;
		}
	}

	/// <summary>
	/// Get the amount of skillpoints THIS HERO can use.
	/// </summary>
	public int UsableAttributePoints
	{
		get
		{
			// Points earned minus points spent, floored at 0 so the result never goes negative.
			int points = this.AttributePoints;

			for (int i=0; i<8; i++)
			{
				CharacterAttributeName atrName = (CharacterAttributeName)i;
				CustomAttribute atr = attributeMap[atrName];
				int costPoints = GetTotalSkillPointsOnAttribute (atrName, atr);
				points -= costPoints;
			}
			points = Mathf.Max (0, points);
			return points;
		}
	}

	public CharacterAttributeName GetRecommendedAttributeName()
	{
		return CharacterAttributeName.Attack;
	}

	/// <summary>
	/// Cumulative XP needed to reach nextLevel, summing each step from level 2 upward.
	/// NextLevelXP(1) is 0. With a setting of 1, NextLevelXP(3) = 4 + 9 = 13.
	/// </summary>
	public static int NextLevelXP(int nextLevel)
	{
		int xp = 0;
		for (int lvl = 2; lvl <= nextLevel; lvl++)
		{
			xp += CurrentToNextLevelXP(lvl);
		}

		return xp;
	}

	/// <summary>
	/// The base is level * min(40, level) * setting, then scaled by level band. With a setting of
	/// 1: level 5 stays 25. Level 15 gives 225*sqrt(15)*0.5, truncated to 435. Level 25 gives
	/// 625*5*0.7, truncated to 2187. Level 45 gives 45*40*sqrt(45), truncated to 12074.
	/// </summary>
	public static int CurrentToNextLevelXP(int nextLevel)
	{
		int level = nextLevel;
		int maxLvlNerfValue = Mathf.Min(40, nextLevel);
		int xp = level * maxLvlNerfValue * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_LEVELUP_XP_PARAM;

		if(nextLevel > 30)
		{
			xp = (int)(xp * Mathf.Sqrt(level));
		}
		else if (nextLevel > 20)
		{
			xp = (int)(xp * Mathf.Sqrt(level) * 0.7f);
		}
		else if(nextLevel > ap_t3)
		{
			xp = (int)(xp * Mathf.Sqrt(level) * 0.5f);
		}

		return xp;
	}

	/// <summary>
	/// Tiers 1, 4 and anything above 4 use fixed counts. Tier 2 costs 3 times the setting and tier
	/// 3 costs 6 times, using the triangular number n(n+1)/2. That product is always even, so the
	/// integer division is exact.
	/// </summary>
	public static int NextTierSoulStone(int nextTier)
	{
		if (nextTier == 1)
		{
			return 7;
		}
		if( nextTier > 4)
		{
			return 96;
		}

		if (nextTier == 4)
		{
			return 72;
		}
		return (1+nextTier) * nextTier/2 * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_EVOLVE_SOULDSTONE_PARAM;
	}

	/// <summary>
	/// Get required coins are calculated by Tier. That's same as used coins.
	/// </summary>
	/// <returns>The tier coins.</returns>
	/// <param name="nextTier">Next tier.</param>
	public static int NextTierCoins(int nextTier)
	{
		// Quadratic in tier, with tier 1 halved by integer division. With a setting of 1000, tiers
		// 1, 2 and 3 cost 500, 4000 and 9000.
		var cost = nextTier * nextTier * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_EVOLVE_COIN_PARAM;
		if (nextTier == 1) {
			cost /= 2;
		}
		return cost;
	}

	public static int GetRequiredSkillPointsForUpgradeAttribute(CharacterAttributeName attributeName, int upgradeLevel)
	{
		if (upgradeLevel < ap_t2 * 1)
			return 1;
		if (upgradeLevel < ap_t2 * 2)
			return 2;
		return 3;
	}

	/// <summary>
	/// Per-tier bonus: 0 at or below 0, then 4, 20, and 48 for tier 3 and above.
	/// AllBonusBuffFromTier sums these, for example 4+20+48 = 72 at tier 3.
	/// </summary>
	public static int BonusBuffOfOneTier(int tier) {
		if (tier <= 0) {
			return 0;
		} else if (tier == 1) {
			return 4;
		} else if (tier == 2) {
			return 20;
		}
		return 48;
	}

	public static int AllBonusBuffFromTier(int tier) {
		int raitingBu = 0;

		for (int i=1; i<=tier; i++) {
			raitingBu += BonusBuffOfOneTier (i);
		}
		return raitingBu;
	}

	public static int GetRequiredSkillPointsForUpgradeAttribute(CharacterAttributeName attributeName, CustomAttribute attribute)
	{
		// Cost of the next upgrade, which is one past the current upgrade level.
		return GetRequiredSkillPointsForUpgradeAttribute(attributeName, attribute.upgradeLevel + 1);
	}

	public static int GetTotalSkillPointsOnAttribute(CharacterAttributeName attributeName, CustomAttribute attribute)
	{
		// Total paid for upgrade levels 1..upgradeLevel. Example: at upgrade level 7, levels 1–4
		// cost 1 each and 5–7 cost 2 each, for 10.
		int points = 0;
		for (int i=1; i<=attribute.upgradeLevel; i++) {
			points += GetRequiredSkillPointsForUpgradeAttribute (attributeName, i);
		}

		return points;
	}

	public bool HasFinishedSoloLevel(int levelId)
	{
		// Unlike FinishedSoloLevelAmount, this does not check metaData for null.
		for (int i = 0; i < metaData.completedSoloLevels.Count; i++)
		{
			if(metaData.completedSoloLevels[i] == levelId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finish solo level to get a Solo Badge.
	/// </summary>
	/// <returns>The sololevel.</returns>
	/// <param name="levelId">Level identifier.</param>
	public bool FinishSololevel(int levelId)
	{
		// Duplicate level ids return false and change nothing. The badge flag is set only when the
		// new count becomes a multiple of the setting, for example the 3rd and 6th level when the
		// setting is 3.
		if(!metaData.completedSoloLevels.Contains(levelId))
		{
			metaData.completedSoloLevels.Add(levelId);

			if (metaData.completedSoloLevels.Count % Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT == 0)
			{
				this.setSkillPointFromBadge (true);
			}

			return true;
		}
		return false;
	}

	public void setSkillPointFromBadge(bool toggle)
	{
		// The flag is kept both on the hero and in metaData, which must be non-null.
		didReceiveSkillPointFromBadge = toggle;
		metaData.didReceiveSkillPointFromBadge = toggle;
	}
    
	/// <summary>
	/// Gets the amount of finished solo level.
	/// </summary>
	/// <value>The finished solo level amount.</value>
	public int FinishedSoloLevelAmount
	{
		get
		{
			if(metaData == null || metaData.completedSoloLevels == null)
			{
				return 0;
			}
			return metaData.completedSoloLevels.Count;
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so each attribute can be set once per hero.
	/// Calling LoadData twice on the same Hero fails.
	/// </summary>
	private CustomAttribute SetAttribute(int index, float _base, float growth = 1)
	{
		CharacterAttributeName attributeName = (CharacterAttributeName)index;
		CustomHeroAttribute attribute = new CustomHeroAttribute();
		attribute.hero = this;
		attribute.BaseValue = _base;
		attribute.growth = growth;

		attributeMap.Add(attributeName, attribute);

		return attribute;
	}

	/// <summary>
	/// Links a derived attribute to a high-level attribute and the function that converts its
	/// value.
	/// </summary>
	private CustomAttribute SetAttribute(int index, float _base, CustomAttribute highLevelAttribute, Func<float, float> highLevelAttributeAlgorithm)
	{
		CharacterAttributeName attributeName = (CharacterAttributeName)index;
		CustomHeroAttribute attribute = new CustomHeroAttribute();
		attribute.hero = this;
		attribute.BaseValue = _base;

		attribute.highLevelAttribute = highLevelAttribute;
		attribute.highLevelAttributeAlgorithm = highLevelAttributeAlgorithm;

		attributeMap.Add(attributeName, attribute);

		return attribute;
	}

	CustomAttribute tempAttribute;
	public override CustomAttribute GetAttribute(int attributeID)
	{
		CharacterAttributeName attributeName = (CharacterAttributeName)attributeID;
		// A missing key yields null. The result passes through the shared tempAttribute field.
		attributeMap.TryGetValue(attributeName, out tempAttribute);

		return tempAttribute;
	}

	public override void LoadData(CharacterData _data)
	{
		// Any CharacterData that is not a HeroData fails the cast below.
		if (_data == null) return;
		HeroData data = (HeroData)_data;
		this.baseData = data;

		this.name = baseData.name;
		this.id = baseData.id;
		this.element = baseElement = baseData.Element;
		this.star = baseData.star;

		// The three high-level stats grow with level and solo badges. Every derived attribute
		// below reads one of them: health feeds Health and Armor, attack feeds Attack and both
		// crit values, and number feeds energy refill, element attack and skill cooldown.
		CustomHeroAttribute health = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelHealth, baseData.BaseHighLvlHealth, baseData.HealthGrowth);
		CustomHeroAttribute attack = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelAttack, baseData.BaseHighLvlAttack, baseData.AttackGrowth);
		CustomHeroAttribute number = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelNumber, baseData.BaseHighLvlMagic, baseData.MagicGrowth);

		health.modifierPerSoloBadge = baseData.HealthModPerSoloBadge;
		attack.modifierPerSoloBadge = baseData.AttackModPerSoloBadge;
		number.modifierPerSoloBadge = baseData.MagicModPerSoloBadge;

		SetAttribute((int)CharacterAttributeName.Health, 80, health, HighLevelAttributeToHealth);
		SetAttribute((int)CharacterAttributeName.Attack, 20, attack, HighLevelAttributeToAttack);
		SetAttribute((int)CharacterAttributeName.Armor, 0, health, HighLevelAttributeToDefense);
		SetAttribute((int)CharacterAttributeName.CritChance, 0, attack, HighLevelAttributeToCritChance);
		SetAttribute((int)CharacterAttributeName.CritDamage, 0, attack, HighLevelAttributeToCritDamage);
		SetAttribute((int)CharacterAttributeName.EnergyRefillSpeed, 0, number, HighLevelAttributeToEnergyRefillSpeed);
		SetAttribute((int)CharacterAttributeName.ElementAttack, 20, number, HighLevelAttributeToElementAttack);
		SetAttribute((int)CharacterAttributeName.SkillCooldown, 0, number, HighLevelAttributeToSkillCooldown);
		// After-effect attributes start at 0 and are not linked to any high-level stat.
		SetAttribute ((int)CharacterAttributeName.AfterEffectAmount, 0f);
		SetAttribute ((int)CharacterAttributeName.AfterEffectOver, 0f);
        SetAttribute((int)CharacterAttributeName.AfterEffectSpeedUp, 0f);
        SetAttribute((int)CharacterAttributeName.AfterEffectHealUp, 0f);

        ballName = baseData.defaultBall;

		// The default costume id is built from the name reduced to lowercase letters. It only
		// persists if metaData is already set.
		CostumeId = string.Format("costume_{0}_default", CustomMethods.KeepAlphabeticalAndTransToLower(name));
	}

	public void InitFromMetaData(HeroMetaData meta)
	{
		// metaData is assigned first because Tier and MaxLevel, which the CurXP setter reads, come
		// from it.
		metaData = meta;
		this.id = meta.id;
		// Goes through the setter, so XP events fire and leveled values are recomputed. The
		// high-level attributes must already exist from LoadData.
		this.CurXP = meta.currentXP;
		this.SetTier(meta.tier);
		this.kills = meta.kills;
		this.uses = meta.uses;
		this.skillUses = meta.skillUses;
		this.deaths = meta.deaths;
		this.didReceiveSkillPointFromBadge = meta.didReceiveSkillPointFromBadge;
		this.ownerId = meta.ownerId;
		
		// meta.skills may hold at most four entries to fit the slot array. Empty strings become
		// HeroSkilData.None.
		for(int i = 0; i < meta.skills.Length; i++)
		{
			if (!string.IsNullOrEmpty(meta.skills[i]))
				equippedSkills[i].LoadFromStringData(meta.skills[i]);
			else
				equippedSkills[i] = HeroSkilData.None;
		}
	}

	public GameObject InstantiateGameObject()
	{
		GameObject prefab = this.GetPrefab();
		if (prefab != null)
		{
			// Instantiated at the origin with the prefab's own rotation.
			this.gameObject = GameObject.Instantiate(prefab, Vector3.zero, prefab.transform.rotation);

			// Hands this hero to components implementing IAttributeContainerReference<Character>
			// on the root object of the instance.
			ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null, (x, y) =>
			{
				x.SetClassInstance(this);
			});
		}
		prefab = null;
		// When the prefab fails to load, whatever gameObject held before is returned.
		return this.gameObject;
	}

	public string Tooltip_HighLevelHealth
	{
		get
		{
			int highHealth = this.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
			float damageBlock = this.GetAttribute(CharacterAttributeName.Armor).CurrentIntValue;

			// Shows the share of damage blocked by armor as a percentage, 1 minus the armor
			// multiplier times 100.
			float damageTakePercent = 1 - DamageCalculator.DamageMultiplierWithDefense(damageBlock);

			return string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlHealth, highHealth, damageTakePercent * 100);
		}
	}

	public string Tooltip_HighLevelAttack
	{
		get
		{
			int damage = this.GetAttribute(CharacterAttributeName.Attack).CurrentIntValue;
			float critChance = this.GetAttribute(CharacterAttributeName.CritChance).CurrentValue;
			float critDamage = this.GetAttribute(CharacterAttributeName.CritDamage).CurrentValue;

			// Crit values are fractions and are shown as percentages.
			return string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlAttack, damage, critChance * 100, critDamage * 100);
		}
	}

	public string Tooltip_HighLevelMagic
	{
		get
		{
			int highMagic = this.GetAttribute(CharacterAttributeName.ElementAttack).CurrentIntValue;
			float energyRefill = this.GetAttribute(CharacterAttributeName.EnergyRefillSpeed).CurrentValue;

			return string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlMagic, highMagic, energyRefill);
		}
	}
	
	public void AutoAssignSkillPoints()
	{
		// Up to five passes, each raising every affordable attribute among ids 0–7 by one level.
		// Usable points are recomputed before every upgrade. With 3 points, the first three
		// attributes each gain one level in pass one, and the loop stops.
		for (int j=0; j<5; j++)
		{
			for (int i=0; i<8; i++)
			{
				CharacterAttributeName atrName = (CharacterAttributeName)i;
				CustomAttribute atr = attributeMap[atrName];
				var point = Hero.GetRequiredSkillPointsForUpgradeAttribute (atrName, atr);
				if (UsableAttributePoints >= point)
					atr.upgradeLevel += 1;
			}

			if (UsableAttributePoints == 0)
				break;
		}
	}

	public void ClearUsedSkillPoints()
	{
		// Resetting upgrade levels to 0 makes UsableAttributePoints equal AttributePoints again.
		for (int i=0; i<8; i++)
		{
			CharacterAttributeName atrName = (CharacterAttributeName)i;
			CustomAttribute atr = attributeMap[atrName];
			atr.upgradeLevel = 0;
		}
	}

	/// <summary>
	/// Formats as "prefix_AttributeName".
	/// </summary>
	private string ModifierName(string prefix, CharacterAttributeName attributeName)
	{
		return string.Format("{0}_{1}", prefix, attributeName.ToString());
	}

	#region Bonus buff from hero stone

	AttributeModifier hpModifierFromHeroStone = new AttributeModifier(0, AttributeModifierAlgorithmType.Addition);

	public void AddBonusAttributeFromHeroStone()
	{
		// if borrowed, no capable to get extra buff from hero stone

		if (this.IsBorrowed) {
			return;
		}

		// find heroStone from items
		 ZombieRollerz.Item heroStone = Singleton<ItemPool>.Instance.items.Find(new Predicate<ZombieRollerz.Item>(
			(ZombieRollerz.Item _item) => {
				return (_item is SoulStone) && ((SoulStone)_item).heroID  == id;
			})
		);
		if (heroStone != null) {
			
			// The bonus is capped at the stones needed for the next tier. At tier 3 that is
			// NextTierSoulStone(4) = 72 stones, and at tier 4 and above it is 96.
			int itemAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(heroStone.ItemId);

			// each hero stone up to the amount needed for the next tier grants 5 health
            itemAmount = Mathf.Min(MaxAmountOfHeroStoneToAddBonusAttribute(Tier), itemAmount);

			hpModifierFromHeroStone.value = itemAmount * GlobalSettings.BONUS_HP_PER_STONE;
			this.GetAttribute (CharacterAttributeName.Health).AddModifier (hpModifierFromHeroStone);
		} else {
			// Without a matching soul-stone item, the stone bonus is removed from Health.
			this.GetAttribute (CharacterAttributeName.Health).RemoveModifier (hpModifierFromHeroStone);
		}
	}

	#endregion

	public static int MaxAmountOfHeroStoneToAddBonusAttribute(int tier)
	{
		int count = NextTierSoulStone(tier + 1);
		return count;
	}

	// ILevelable========================================================
	public int CurXP
	{
		get
		{
			return this.curXP;
		}
		set
		{
			// At or above MaxLevel, any gain pins XP to the threshold of MaxLevel, with no events
			// and no recompute. Otherwise OnHeroAddXp gets the difference, which may be negative.
			// OnHeroLevelup fires once with the new level even if several levels were crossed.
			int xpDifference = value - this.curXP;
			int oldLevel = this.Level;
			if (oldLevel >= this.MaxLevel && value > this.curXP)
			{
				this.curXP = Hero.NextLevelXP(this.MaxLevel);
			}
			else
			{
				this.curXP = value;

				if (Hero.OnHeroAddXp != null)
				{
					Hero.OnHeroAddXp(this, xpDifference);
				}

				int newLevel = this.Level;
				if (newLevel > oldLevel)
				{
					if (Hero.OnHeroLevelup != null)
					{
						Hero.OnHeroLevelup(this, this.Level);
					}
				}

				// The leveled values take the level minus 1, so level 1 applies no growth.
				this.Attribute_HighLevelHealth.CalculateLeveledValue(newLevel - 1);
				this.Attribute_HighLevelAttack.CalculateLeveledValue(newLevel - 1);
				this.Attribute_HighLevelMagic.CalculateLeveledValue(newLevel - 1);
			}
		}
	}

	public int Level
	{
		get
		{
			int level;
			// Climbs while XP reaches the cumulative threshold of the next level. With a setting
			// of 1, thresholds are 4 for level 2 and 13 for level 3, so 10 XP gives level 2. The
			// result is then capped at MaxLevel.
			for (level = 1; this.CurXP >= Hero.NextLevelXP(level + 1); level++)
			{ }

			return Mathf.Clamp(level, 0, this.MaxLevel);
		}
		set
		{
			// Sets XP to the exact threshold of the clamped level, passing through the CurXP
			// setter and its events.
			int level;
			level = value;
			level = Mathf.Clamp(level, 1, this.MaxLevel);
			this.CurXP = Hero.NextLevelXP(level);
		}
	}

	public int MaxLevel
	{
		get
		{
			// Each tier unlocks HERO_LEVEL_PER_EVOLVE more levels up to HERO_MAX_LEVEL. With 20
			// and 80, tier 0 allows 20 and tier 4 is capped at 80.
			return Mathf.Min((this.Tier + 1) * GlobalSettings.HERO_LEVEL_PER_EVOLVE, GlobalSettings.HERO_MAX_LEVEL);
		}
	}

	int maxTier = 4;

	public override void SetTier(int _tier)
	{
		// Without metaData the tier cannot be stored, and Tier then reads 0.
		if (metaData == null)
			return;
		
		metaData.tier = Mathf.Clamp(_tier, 0, MaxTier);
	}

	// Properties:
	public override int Tier
	{
		get
		{
			if (this.metaData == null)
			{
				return 0;
			}
			return this.metaData.tier;
		}
	}

	public override int MaxTier
	{
		get
		{
			return maxTier;
		}
		set
		{
			maxTier = value;
		}
	}
}

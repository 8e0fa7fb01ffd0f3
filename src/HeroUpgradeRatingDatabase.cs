/*
 * Builds the default upgrade-rate table. It holds one HeroAttributeUpgradeRatingDataList for each
 * upgradeable hero attribute, and each list starts with five default entries. The static path
 * names a JSON file for this data.
 */
using UnityEngine;

[System.Serializable]
/// <summary>
/// The upgradeable data of heroes, a formatter script
/// </summary>
public class HeroUpgradeRatingDatabase
{
	public static string path = "Assets/Resources/Data/Hero/HeroUpgradableDataRate.json";
	public System.Collections.Generic.List<HeroAttributeUpgradeRatingDataList> list;

	public HeroUpgradeRatingDatabase()
	{
		list = new System.Collections.Generic.List<HeroAttributeUpgradeRatingDataList>();
		var enumValues = System.Enum.GetValues(typeof(CharacterAttributeName));
		for (int i = 0; i < enumValues.Length; i++)
		{
			// Only these eight CharacterAttributeName values get entries. Entries follow the order
			// Enum.GetValues returns, which is by underlying value, and each stores the value's
			// name as a string.
			if (((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.Attack)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.Armor)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.Defense)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.ElementAttack)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.CritChance)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.CritDamage)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.EnergyRefillSpeed)
				|| ((CharacterAttributeName)enumValues.GetValue(i) == CharacterAttributeName.SkillCooldownReduction)
				)
			{
				HeroAttributeUpgradeRatingDataList attribute = new HeroAttributeUpgradeRatingDataList();
				attribute.attribute = enumValues.GetValue(i).ToString();
				list.Add(attribute);
			}
		}
	}
}

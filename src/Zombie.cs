using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zombie's data in battle: its database entry, tier and attributes. Each tier above the first
/// raises health, attack and element attack by the base values once more.
/// </summary>
public class Zombie : Character
{
    protected ZombieData baseData;
    protected int tier = 1;
    protected int maxTier = 3;

    public Zombie(string _name)
    {
        name = _name;
        attributeMap = new Dictionary<CharacterAttributeName, CustomAttribute>();
    }

    public ZombieData BaseData
    {
        get { return baseData; }
    }

    public bool IsBoss
    {
        get { return baseData != null && baseData.isBoss; }
    }

    public override int Tier
    {
        get { return tier; }
    }

    public override int MaxTier
    {
        get { return maxTier; }
        set { maxTier = value; }
    }

    public override GameObject GetPrefab()
    {
        return baseData == null ? null : Resources.Load(baseData.prefab) as GameObject;
    }

    public override void LoadData(CharacterData _data)
    {
        if (_data == null) return;
        baseData = (ZombieData)_data;
        name = baseData.name;
        element = baseElement = baseData.Element;
        star = baseData.star;

        attributeMap.Clear();
        SetAttribute(CharacterAttributeName.Health, baseData.Health);
        SetAttribute(CharacterAttributeName.Attack, baseData.Attack);
        SetAttribute(CharacterAttributeName.ElementAttack, baseData.ElementAttack);
        SetAttribute(CharacterAttributeName.Armor, baseData.Defense);
        SetAttribute(CharacterAttributeName.CritChance, baseData.CritChance);
        SetAttribute(CharacterAttributeName.CritDamage, baseData.CritDamageMultiplier);
        SetAttribute(CharacterAttributeName.MovementSpeed, baseData.MovementSpeed);
        SetAttribute(CharacterAttributeName.AttackInterval, baseData.AttackInterval);
        SetAttribute(CharacterAttributeName.attackSpeed, baseData.AttackInterval > 0f ? 1f / baseData.AttackInterval : 1f);
        SetAttribute(CharacterAttributeName.AttackRange, baseData.AttackRange);
        SetAttribute(CharacterAttributeName.Regeneration, 0f);
        SetAttribute(CharacterAttributeName.ElementResistance_Fire, 0f);
        SetAttribute(CharacterAttributeName.ElementResistance_Water, 0f);
        SetAttribute(CharacterAttributeName.ElementResistance_Electricity, 0f);
        SetAttribute(CharacterAttributeName.ElementResistance_Nature, 0f);
        tier = 1;
    }

    void SetAttribute(CharacterAttributeName attributeName, float baseValue)
    {
        attributeMap[attributeName] = new CustomAttribute(baseValue);
    }

    /// <summary>
    /// Sets the tier, clamped to 1..MaxTier, and scales health, attack and element attack with it:
    /// tier 2 has twice the tier 1 values, tier 3 three times. Modifiers are kept.
    /// </summary>
    public override void SetTier(int _tier)
    {
        int newTier = Mathf.Clamp(_tier, 1, maxTier);
        if (baseData != null)
        {
            foreach (CharacterAttributeName attributeName in new[] { CharacterAttributeName.Health, CharacterAttributeName.Attack, CharacterAttributeName.ElementAttack })
            {
                CustomAttribute attribute = attributeMap[attributeName];
                attribute.BaseValue = attribute.BaseValue / tier * newTier;
            }
        }
        tier = newTier;
    }

    /// <summary>
    /// A fresh copy of the database values at tier 1, without modifiers, owner or object.
    /// </summary>
    public Zombie Clone()
    {
        Zombie zombie = new Zombie(name);
        zombie.LoadData(baseData);
        zombie.maxTier = maxTier;
        return zombie;
    }
}

using UnityEngine;
using System.Collections.Generic;

public class CustomAttribute : BaseStat
{
    /// <summary>
    /// Attribute indexes for Character.GetAttribute used by the level challenges.
    /// </summary>
    public static class Type
    {
        public const int maxHPMultiplier = (int)CharacterAttributeName.Health;
        public const int baseAttackDamageMultiplier = (int)CharacterAttributeName.Attack;
        public const int critChance = (int)CharacterAttributeName.CritChance;
        public const int moveSpeedMultiplier = (int)CharacterAttributeName.MovementSpeed;
        public const int attackRange = (int)CharacterAttributeName.AttackRange;
    }

    //Base Attributes
    public int upgradeLevel = 0;
    public bool enableMod = true;

    protected List<AttributeModifier> modList;
    public float growth = 1f;   // How many exp(s) one needed for a one level-up
    public CustomAttribute highLevelAttribute;
    public System.Func<float, float> highLevelAttributeAlgorithm;

    /// <summary>
    /// Upgrade experience= baseUpgrade+ experienceGrowth^value
    /// Add growth value in each level when upgrade 
    /// Examples:
    /// Barramore lv1 hp = 1 growth
    /// Barramore lv2 hp = 2 growth
    /// Barramore lv3 hp = 3 growth, etc
    /// </summary>
    public CustomAttribute()
    {
        baseValue = 0f;
        modList = new List<AttributeModifier>();
    }

    public CustomAttribute(float _baseValue)
    {
        baseValue = _baseValue;
        modList = new List<AttributeModifier>();
    }

    // Add a modifier, or update the value of the one with the same hash code
    public void AddModifier(AttributeModifier modifier)
    {
        // While modifiers are disabled, additions are dropped, but removal and clearing still
        // work.
        if (!enableMod)
        {
            return;
        }

        //Gather all mods with the same hash code
        for (int i = 0; i < modList.Count; i++)
        {
            // One entry per hashCode: a repeated add replaces the value. The struct must be
            // written back into the list for the change to stick.
            if (modList[i].hashCode == modifier.hashCode)
            {
                AttributeModifier attrModifier = modList[i];
                attrModifier.value = modifier.value;
                attrModifier.hashCode = modifier.hashCode;
                modList[i] = attrModifier;
                return;
            }
        }
        modList.Add(modifier);
    }

    // Remove the mod added to the attribuute earliier
    public void RemoveModifier(AttributeModifier modifier)
    {
        RemoveModifier(modifier.hashCode);
    }

    public void RemoveModifier(int hashCode)
    {
        // Stops at the first match. AddModifier keeps at most one entry per hashCode.
        for (int i = 0; i < modList.Count; i++)
        {
            if (modList[i].hashCode == hashCode)
            {
                modList.RemoveAt(i);
                return;
            }
        }
    }

    // Clear the list of modifier
    public void ClearModifier()
    {
        modList.Clear();
    }

    // ---Function related to level up and max level cap of a character
    #region 

    public float GetUpgradeUnit(int _upgradeLevel)
    {
        // Returns the same growth for every level.
        return growth;
    }

    #endregion

    //override this value if you then persist some method to modify the base value
    public override float CurrentValue
    {
        get
        {
            float result = 0;
            if (highLevelAttribute == null)
            {
                // The leveled part is rounded up. Example: level 3, growth 0.5 gives 1.5, which
                // becomes 2.
                result = baseValue + Mathf.CeilToInt(leveledValue);
            }
            else
            {
                // highLevelAttributeAlgorithm must be set whenever highLevelAttribute is.
                result = baseValue + highLevelAttributeAlgorithm(highLevelAttribute.CurrentValue);
            }

            // Apply the modifiers
            float eqAdd = 0;        // Sum up all the 'add' modifies
            float eqMul = 1;        // Sum up all the 'multiply' modifiers
            float eqEqu = 0;        // 'Equal' modifiers caused
            bool isEqu = false;     // 'Equal modifier' flag

            for (int i = 0; i < modList.Count; i++)
            {
                if (modList[i].algorithmType == AttributeModifierAlgorithmType.Addition)
                {
                    eqAdd += modList[i].value;
                }
                else if (modList[i].algorithmType == AttributeModifierAlgorithmType.LinearMultiplication)
                {
                    // Multipliers stack additively. Example: 1.2 and 1.3 give 1.5, not 1.56.
                    eqMul += modList[i].value - 1f;
                }
                else if (modList[i].algorithmType == AttributeModifierAlgorithmType.Equal)
                {
                    // The final overwritting modifier!
                    eqEqu = modList[i].value;
                    // With several Equal modifiers, the last one in the list wins.
                    isEqu = true;
                }
            }

            // When 'equal' modifier is added, ignore eqAdd and eqMul
            if (isEqu)
                result = eqEqu;
            else
            {
                // CurrentValue = (Base value + leveled value + added modifiers) * mul modifier
                eqMul = Mathf.Max(0, eqMul);
                // Example: 10 + 5 added, × 1.5 = 22.5. The multiplier floors at 0, so stacked
                // reductions give 0, never a negative value.
                result = (result + eqAdd) * eqMul;
            }

            // The floor applies to Equal results too.
            result = Mathf.Max(minValue, result);
            return result;
        }
    }

    public int CurrentIntValue
    {
        get
        {
            // Mathf.RoundToInt rounds .5 to the even integer, so 2.5 gives 2.
            return Mathf.RoundToInt(CurrentValue);
        }
    }

    public void CalculateLeveledValue(int level)
    {
        // Example: level 4 × growth 2.5 = 10.
        leveledValue = level * growth;
    }
}

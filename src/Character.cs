/*
 * Base data for game characters: name, star, element, prefab, scene object and an attribute map
 * keyed by enum. Setting MyGameObject caches the IHealth component found on it, or clears the
 * cache for null. Static helpers turn raw stat values into combat numbers, and most of them switch
 * from a simple formula to a log curve above a threshold.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
[Serializable]
public abstract class Character : IEvolvable
{
    protected string name;
    protected int star = (int)StarLevel.one;
    protected ElementType element;
    protected ElementType baseElement;
    protected GameObject prefab;
    public virtual GameObject GetPrefab()
    {
        return prefab;
    }

    public bool IsZombie
    {
        get
        {
            return this is Zombie;
        }
    }
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public ElementType Element
    {
        get
        {
            return element;
        }
        set
        {
            element = value;
        }
    }
    public ElementType BaseElement
    {
        get
        {
            return baseElement;
        }
    }
    public virtual Sprite Icon
    {
        get
        {
            return null;
        }
    }
    public abstract void SetTier(int _tier);
    public abstract int Tier { get; }
    public int Star
    {
        get
        {
            return star;
        }
        set
        {
            star = value;
        }
    }

    public abstract int MaxTier
    {
        get;set;
    }

    public static int attributeCount = -1;
    protected Dictionary<CharacterAttributeName, CustomAttribute> attributeMap;
    public Dictionary<CharacterAttributeName, CustomAttribute> AttributeMap
    {
        get
        {
            return attributeMap;
        }
    }

    /// <summary>
    /// -1 marks a count not yet taken; the enum is counted on first use and cached.
    /// </summary>
    public static int AttributeCount
    {
        get
        {
            if (attributeCount == -1)
            {
                attributeCount = Enum.GetNames(typeof(CharacterAttributeName)).Length;
            }
            return attributeCount;
        }
    }

    public float AttackAnimationTime
    {
        get
        {
            // The time is the inverse of attack speed; for example, a current value of 2 gives
            // 0.5.
            return 1f / GetAttribute((int)CharacterAttributeName.attackSpeed).CurrentValue;
        }
    }


    public ElementType GetElementType()
    {
        return element;
    }
    protected GameObject gameObject;
    public GameObject MyGameObject
    {
        get
        {
            return gameObject;
        }
        set
        {
            gameObject = value;
            if (gameObject != null)
            {
                m_Health = gameObject.GetComponent<IHealth>();
            }
            else
            {
                m_Health = null;
            }

        }
    }

    protected IHealth m_Health;
    public IHealth MyHealth
    {
        get
        {
            return m_Health;
        }
    }

    public virtual CustomAttribute GetAttribute(int id)
    {
        // The id is cast to the enum, and null is returned when the map has no entry for it.
        CharacterAttributeName attributeName = (CharacterAttributeName)id;
        CustomAttribute outAttribute = null;
        this.attributeMap.TryGetValue(attributeName, out outAttribute);
        return outAttribute;
    }

    public CustomAttribute GetAttribute(CharacterAttributeName name)
    {
        return GetAttribute((int)name);
    }

    public void ClearAttributeModifier()
    {
        foreach (KeyValuePair<CharacterAttributeName, CustomAttribute> item in attributeMap)
        {
            item.Value.ClearModifier();
        }
    }

    public virtual void LoadData(CharacterData _data)
    {

    }

    public static float HighLevelAttributeToHealth(float value)
    {
        // For example, 50 gives 200 health.
        return value * 4f;
    }

    public static float HighLevelAttributeToAttack(float value)
    {
        return value;
    }

    public static float HighLevelAttributeToDefense(float value)
    {
        float defence = 0f;
        // Below the threshold the curve is linear: 100 gives (70-4)/7, about 9.43. At 208 the
        // linear form gives about 20.23 and the log form 3.9*log10(208000), about 20.74, so the
        // switch is a small step up.
        if (value > 208)
        {
            defence = 3.9f * Mathf.Log10(value * 1000);
        }
        else
        {
            defence = (0.7f * value - 4) / 7;
        }

        return defence;
    }

    public static float HighLevelAttributeToElementAttack(float value)
    {
        return value;
    }

    public static float HighLevelAttributeToCritChance(float value)
    {
        float critChance = 0;
        // 100 gives 30/105, about 0.286. At 265 the two forms give about 0.702 and 0.705; Max
        // keeps results from going below 0.
        if (value > 265)
        {
            critChance = 0.13f * Mathf.Log10(value * 1000);
        }
        else
        {
            critChance = Mathf.Max(0.3f * value / (100f + 0.05f * value), 0);
        }
        return critChance;
    }

    public static float HighLevelAttributeToCritDamage(float value)
    {
        float critDamage = 0;
        // 100 gives 3; at 280 the linear form gives 6.6 and the log form about 6.61.
        if (value > 280)
        {
            critDamage = 1 + 1.03f * Mathf.Log10(value * 1000);
        }
        else
        {
            critDamage = 1f + value / 50f;
        }

        return critDamage;
    }

    public static float HighLevelAttributeToEnergyRefillSpeed(float value)
    {
        // 0 gives 90/140, about 0.643, and 40 uses the second form for 130/150, about 0.867. The
        // upper clamp of 1.35 is reached near 84.
        if (value < 40f)
        {
            return Mathf.Clamp((1.5f * value + 90f) / (value + 140f), 0f, 1.35f);
        }
        else
        {
            return Mathf.Clamp((3f * value + 10f) / (value + 110f), 0f, 1.35f);
        }
    }

    public static float HighLevelAttributeToSkillCooldown(float value)
    {
        // Values up to 30 give 0; for example, 50 gives 4.
        return Mathf.Max(0, value / 5 - 6);
    }
}

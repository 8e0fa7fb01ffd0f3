/*
 * Turns attacker and defender stats into a single hit's damage. Calculate has a fixed order: it
 * picks the element and its relation, sums flat damage with the attack-stat parts, applies the
 * defense factor and the element relation bonus, rolls a crit, clamps to a range, and then splits
 * the total into physical and elemental parts. PropCalculate is a shorter path for a bare element
 * and base value, with no attacker stats and no crit. Both return CalculatedDamageData, starting
 * from Empty with the source filled in.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Kingdom;

public static class DamageCalculator
{
    /// <summary>
    /// The defense curve. Defense 10 gives 1 - 0.6/1.6 = 0.625. Defense 50 or more reaches the 0.25
    /// floor (3/4 reduction). Negative defense raises the multiplier above 1, toward 2.
    /// </summary>
    public static float DamageMultiplierWithDefense(float defense)
    {
        float multi = 1f - 0.06f * defense / (1f + 0.06f * Mathf.Abs(defense));
        multi = Mathf.Max(0.25f, multi);
        return multi;
    }

    /// <summary>
    /// Resistance 30 gives 0.7. The clamp keeps the result in 0..1, so 150 gives 0 and -20 gives 1.
    /// </summary>
    public static float DamageMultiplierElementResistance(float elementResistance)
    {
        float multi = (100f - elementResistance) / 100f; // It's like defense
        multi = Mathf.Clamp01(multi);
        return multi;
    }

    public static CalculatedDamageData Calculate(Character attacker, Character defender, float damageMultiplier, GameObject source, Param param = default(Param))
    {
        float damage = 0;

        float physicalDamage = 0;

        float elementDamage = 0;

        CalculatedDamageData ret = CalculatedDamageData.Empty;
        ret.source = source;

        float damageReductionByDefense = 1.0f;
        float elementalRelationBonus = 0;

        ElementType elementType = param.element;

        // Param is a struct passed by value, so this default changes only the local copy. It makes
        // sure that a damageMultiplier hit with no multipliers set still scales with the ATTACK
        // stat.
        if (param.attackMultiplier <= 0 && param.elementMultiplier <= 0 && param.damageMode == DamageMode.damageMultiplier)
        {
            param.attackMultiplier = 1;
        }

        if (defender != null)
        {
            // The attacker's own element replaces param.element unless the param marks its element
            // as individual. With no defender, elementEffect keeps the Relation.none it got from
            // Empty.
            if (attacker != null && param.individualElementType == false)
            {
                elementType = attacker.GetElementType();
            }
            ret.elementEffect = ElementRelation.GetElementRelation(elementType, defender.GetElementType());


        }
        ret.elementType = elementType;

        float newDamage = 0;

        // In damageMultiplier mode there is no flat part, and all damage comes from the stat terms
        // below. The HP modes read IHealth only when the defender's object can handle it.
        // Otherwise the flat part stays 0.
        if (param.damageMode == DamageMode.damageMultiplier)
        {
            newDamage = 0;
        }
        else if (param.damageMode == DamageMode.fixedValue)
        {
            newDamage = param.baseDamage * damageMultiplier;
        }
        else if (param.damageMode == DamageMode.maxHpMultiplier)
        {
            if (defender != null && defender.MyGameObject != null && ExecuteEvents.CanHandleEvent<IHealth>(defender.MyGameObject))
            {
                IHealth health;
                health = defender.MyGameObject.GetComponent<IHealth>();
                newDamage = health.MaxHP * param.baseDamage;
            }
        }
        else if (param.damageMode == DamageMode.currentHpMultiplier)
        {
            if (defender != null && defender.MyGameObject != null && ExecuteEvents.CanHandleEvent<IHealth>(defender.MyGameObject))
            {
                IHealth health;
                health = defender.MyGameObject.GetComponent<IHealth>();
                newDamage = health.CurrentHP * param.baseDamage;
            }
        }

        // Flat damage counts as physical unless the param carries its own non-None element.
        if (param.individualElementType == false || elementType == ElementType.None)
        {
            physicalDamage += newDamage;
        }
        else
        {
            elementDamage += newDamage;
        }

        damage += newDamage;

        if (attacker != null)
        {
            if (param.attackMultiplier > 0)
            {
                newDamage = attacker.GetAttribute(Attribute.Type.ATTACK).CurrentValue * damageMultiplier * param.attackMultiplier;
                physicalDamage += newDamage;
                damage += newDamage;
            }

            if (param.elementMultiplier > 0)
            {
                newDamage = attacker.GetAttribute(Attribute.Type.ELEMENTAL_ATTACK).CurrentValue * damageMultiplier * param.elementMultiplier;
                elementDamage += newDamage;
                damage += newDamage;
            }
        }
        else
        {
            // With no attacker, the total becomes 1. The physical and element parts keep the flat
            // value, which is later clamped against the total.
            damage = 1;
        }

        if (defender != null)
        {
            // Defense reduces only stat-based hits where the attack multiplier is at least the
            // element multiplier. Fixed and HP-based modes ignore defense.
            if (param.ignoreDefense == false && param.damageMode == DamageMode.damageMultiplier && param.attackMultiplier >= param.elementMultiplier)
            {
                float defense = defender.GetAttribute(Attribute.Type.DEFENCE).CurrentValue;
                damageReductionByDefense = DamageMultiplierWithDefense(defense);
            }

            if (param.considerElementRelation == true)
            {
                // Zombie defenders use the same bonus formulas as the other branch, but they also
                // advance quest counters. The neutral relation counts only here.
                if (defender.IsZombie)
                {
                    if (ret.elementEffect == Relation.strong)
                    {
                        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.ElementalSuperiority);
                        // A strong relation adds the attacker's ELEMENTAL_ATTACK scaled like a
                        // normal hit, plus the battle-wide extra effect. For example, 40 × 1.5 ×
                        // (1 + 0.2) = 72. Without an attacker the bonus is 0.
                        elementalRelationBonus = attacker != null ? attacker.GetAttribute(Attribute.Type.ELEMENTAL_ATTACK).CurrentValue : 0;
                        elementalRelationBonus *= damageMultiplier * (1 + BattleController.Instance.extraElementalRelationEffect);

                        if (param.elementMultiplier > 0)
                        {
                            elementalRelationBonus *= param.elementMultiplier;
                        }
                    }
                    else if (ret.elementEffect == Relation.weak)
                    {
                        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.ElementalInferiority);
                        // A weak relation gives a negative bonus. It is the element part after the
                        // defense factor, times the weak modifier from settings.
                        elementalRelationBonus = -elementDamage * damageReductionByDefense * GlobalSettings.elementRelation_weak_damageModifier;
                        elementalRelationBonus *= 1 + BattleController.Instance.extraElementalRelationEffect;
                    }
                    else if (ret.elementEffect == Relation.neutral)
                    {
                        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.ElementalNeutrality);
                    }
                }
                else
                {
                    if (ret.elementEffect == Relation.strong)
                    {
                        elementalRelationBonus = attacker != null ? attacker.GetAttribute(Attribute.Type.ELEMENTAL_ATTACK).CurrentValue : 0;
                        elementalRelationBonus *= damageMultiplier * (1 + BattleController.Instance.extraElementalRelationEffect);
                        if (param.elementMultiplier > 0)
                        {
                            elementalRelationBonus *= param.elementMultiplier;
                        }
                    }
                    else if (ret.elementEffect == Relation.weak)
                    {
                        elementalRelationBonus = -elementDamage * damageReductionByDefense * GlobalSettings.elementRelation_weak_damageModifier;
                        elementalRelationBonus *= 1 + BattleController.Instance.extraElementalRelationEffect;
                    }
                }
            }
        }

        // Apply reductions or buffs.
        damage *= damageReductionByDefense;
        physicalDamage *= damageReductionByDefense;
        // A penalty may not wipe out a positive hit. For example, damage 10 with bonus -12 becomes
        // 1, all of it physical.
        if (damage > 0 && damage + elementalRelationBonus <= 0)
        {
            damage = 1;
            physicalDamage = 1;
            elementDamage = 0;
        }
        else
        {
            damage += elementalRelationBonus;
            elementDamage += elementalRelationBonus;
        }

        // baseDamage is truncated before the crit and the range clamp, so it records the pre-crit
        // value.
        ret.baseDamage = (int)damage;
        float critDamage = 0;

        if (attacker != null && param.critChanceMultiplier > 0 && param.critDamageMultiplier > 0)
        {
            // The crit multiplier is scaled around 1. A CRIT_DAMAGE of 1.5 with a multiplier of 2
            // gives 1 + 0.5 × 2 = 2.
            critDamage = 1 + (attacker.GetAttribute(Attribute.Type.CRIT_DAMAGE).CurrentValue - 1) * param.critDamageMultiplier;

            float critChance = attacker.GetAttribute(Attribute.Type.CRIT_CHANCE).CurrentValue * param.critChanceMultiplier;
            if (defender != null && defender.IsZombie && ret.elementEffect == Relation.strong)
            {
                // Zombies hit with a strong relation get extra crit chance from settings. Negative
                // totals are floored at 0 before the roll.
                critChance += GlobalSettings.elementRelation_strong_citChanceMultiplier;
            }
            critChance = Mathf.Max(0, critChance);
            ret.isCritical = Random.Range(0f, 1f) < critChance;

            if (ret.isCritical == false)
            {
                critDamage = 0;
            }
        }

        // Non-crits, and hits that never rolled, end up at 0 or unset, and Max lifts them to 1. A
        // crit multiplier below 1 is also raised to 1, so crits never lower damage.
        critDamage = Mathf.Max(1, critDamage);
        damage = critDamage * damage;
        physicalDamage = critDamage * physicalDamage;

        // The range applies only when both bounds are positive. The zero vector from the Param
        // constructor leaves damage unbounded.
        if (param.damageRange.x > 0 && param.damageRange.y > 0)
        {
            damage = Mathf.Clamp(damage, param.damageRange.x, param.damageRange.y);
        }

        ret.damage = (int)damage;

        // The physical part is clamped into 0..damage and the element part takes the remainder, so
        // the two always sum to ret.damage. Crit growth and range clamping therefore land in the
        // element part.
        ret.physicalDamage = Mathf.RoundToInt(Mathf.Clamp(physicalDamage, 0, ret.damage));
        ret.elementDamage = ret.damage - ret.physicalDamage;
        return ret;
    }

    /// <summary>
    /// This path reads the defender's Element property rather than GetElementType. It always
    /// applies the defense curve: with no defender, defence 0 gives a factor of 1.
    /// </summary>
    public static CalculatedDamageData PropCalculate(ElementType attackerElement, float baseDamage, Character defender, GameObject source)
    {
        CalculatedDamageData ret = CalculatedDamageData.Empty;
        ret.source = source;

        float damageReductionByDefense = 1f;
        float elementalRelationBonus = 0;
        float damage = baseDamage;

        if (defender != null)
            ret.elementEffect = ElementRelation.GetElementRelation(attackerElement, defender.Element);

        float defence = 0f;
        if (defender != null)
            defence = defender.GetAttribute(Attribute.Type.DEFENCE).CurrentValue;

        damageReductionByDefense = DamageMultiplierWithDefense(defence);

        // Relation bonuses are to applied after defense reduction.
        if (ret.elementEffect == Relation.strong)
        {
            elementalRelationBonus = baseDamage;
            elementalRelationBonus *= 1 + BattleController.Instance.extraElementalRelationEffect;
        }
        else if (ret.elementEffect == Relation.weak)
        {
            elementalRelationBonus = -damage * 0.5f;
            elementalRelationBonus *= 1 + BattleController.Instance.extraElementalRelationEffect;
        }

        // Apply reductions or buffs.
        damage = (damage * damageReductionByDefense) + elementalRelationBonus;
        ret.baseDamage = (int)damage;

        ret.damage = (int)damage;

        return ret;
    }

    [System.Serializable]
    public struct Param
    {
        public DamageMode damageMode;
        public Vector2 damageRange;

        public float baseDamage;
        public float attackMultiplier;
        public float elementMultiplier;
        public float critChanceMultiplier;
        public float critDamageMultiplier;
        public bool ignoreDefense;
        public bool considerElementRelation;
        public bool individualElementType;
        public ElementType element;

        /// <summary>
        /// The defaults give a stat-based, physical, critable hit with no range, no element and
        /// defense applied.
        /// </summary>
        public Param(float _attack = 1, float _elementAttack = 0, float _critChance = 1, float _cridDamage = 1)
        {
            ignoreDefense = false;
            considerElementRelation = false;
            critChanceMultiplier = _critChance;
            critDamageMultiplier = _cridDamage;
            element = ElementType.None;
            damageMode = DamageMode.damageMultiplier;
            baseDamage = 1;
            damageRange = Vector2.zero;
            attackMultiplier = _attack;
            elementMultiplier = _elementAttack;
            individualElementType = false;
        }

        /// <summary>
        /// The presets are: None, an attack-stat hit without crits; Physic, the same with crits;
        /// and Elemental, an elemental-stat hit only, without crits.
        /// </summary>
        public static Param None = new Param(1, 0, 0, 0);
        public static Param Physic = new Param(1, 0, 1, 1);
        public static Param Elemental = new Param(0, 1, 0, 0);
    }
}

[System.Serializable]
public struct CalculatedDamageData
{
    public int damage;
    public Relation elementEffect;
    public bool isCritical;
    public bool isCounter;
    public bool isBullseye;
    public GameObject source;
    public int baseDamage;
    public bool silent;
    public int physicalDamage;
    public int elementDamage;
    public ElementType elementType;

    public static CalculatedDamageData Empty = new CalculatedDamageData(0, Relation.none, false);
    public static CalculatedDamageData One = new CalculatedDamageData(1, Relation.none, false);
    public static CalculatedDamageData Max = new CalculatedDamageData(99999999, Relation.none, false);

    /// <summary>
    /// These constructors set both physical and element parts to the full damage rather than
    /// splitting it.
    /// </summary>
    public CalculatedDamageData(int _damage, Relation _elementEffect, bool _isCrit)
    {
        damage = _damage;
        elementEffect = _elementEffect;
        isCritical = _isCrit;
        isCounter = false;
        isBullseye = false;
        source = null;
        baseDamage = _damage;
        silent = false;
        physicalDamage = damage;
        elementDamage = damage;
        elementType = ElementType.None;
    }

    public CalculatedDamageData(int _damage, Relation _elementEffect, bool _isCrit, GameObject _source)
    {
        damage = _damage;
        elementEffect = _elementEffect;
        isCritical = _isCrit;
        isCounter = false;
        isBullseye = false;
        source = _source;
        baseDamage = _damage;
        silent = false;
        physicalDamage = damage;
        elementDamage = damage;
        elementType = ElementType.None;
    }

    public CalculatedDamageData(float _damage, Relation _elementEffect, bool _isCrit, GameObject _source)
    {
        // The float is rounded up, so 2.1 becomes 3, and baseDamage takes the rounded value.
        damage = Mathf.CeilToInt(_damage);
        elementEffect = _elementEffect;
        isCritical = _isCrit;
        isCounter = false;
        isBullseye = false;
        source = _source;
        baseDamage = damage;
        silent = false;
        physicalDamage = damage;
        elementDamage = damage;
        elementType = ElementType.None;
    }
}

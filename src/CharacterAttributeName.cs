/// <summary>
/// Keys of a character's attribute map. The numbers are the attribute ids (0 health, 1 attack,
/// 2 defence, 3 elemental attack, 8 move speed, 9 attack interval, 101 and 102 a hero's
/// high-level magic and attack). Values 0 to 7 are the eight attributes a hero spends skill
/// points on. The other index names of the code (AttributeType, ZombieAttributeType, ...) point
/// at these values; the names after the last number are other spellings of the same attributes
/// (Enum.GetValues lists each of them too). Defense and SkillCooldownReduction name only rows of
/// the upgrade-rate table.
/// </summary>
public enum CharacterAttributeName
{
    Health = 0,
    Attack = 1,
    Armor = 2,
    ElementAttack = 3,
    CritChance = 4,
    CritDamage = 5,
    EnergyRefillSpeed = 6,
    SkillCooldown = 7,
    MovementSpeed = 8,
    AttackInterval = 9,
    AttackRange = 10,
    attackSpeed = 11,
    Regeneration = 12,
    ElementResistance_Fire = 13,
    ElementResistance_Water = 14,
    ElementResistance_Electricity = 15,
    ElementResistance_Nature = 16,
    AfterEffectAmount = 17,
    AfterEffectOver = 18,
    AfterEffectSpeedUp = 19,
    AfterEffectHealUp = 20,
    Defense = 21,
    SkillCooldownReduction = 22,
    HighLevelHealth = 100,
    HighLevelNumber = 101,
    HighLevelAttack = 102,

    HP = Health,
    Hp = Health,
    Damage = Attack,
    Atk = Attack,
    Elemental = ElementAttack,
    Acc = ElementAttack,
}

/// <summary>
/// Attribute indexes for Character.GetAttribute under the many names the skills, challenges and effects use.
/// </summary>
public static class AttributeType
{
    /// <summary>
    /// Eight names resolve to the Attack index, so changing CharacterAttributeName.Attack moves
    /// every one of them together.
    /// </summary>
    public const int Attack = (int)CharacterAttributeName.Attack;
    public const int ATK = (int)CharacterAttributeName.Attack;
    public const int Atk = (int)CharacterAttributeName.Attack;
    public const int attack = (int)CharacterAttributeName.Attack;
    public const int heroAttack = (int)CharacterAttributeName.Attack;
    public const int rangedAttack = (int)CharacterAttributeName.Attack;
    public const int StrikePower = (int)CharacterAttributeName.Attack;
    public const int Damage = (int)CharacterAttributeName.Attack;
    /// <summary>
    /// Four spellings of the Health index, for callers that spell it differently.
    /// </summary>
    public const int Health = (int)CharacterAttributeName.Health;
    public const int health = (int)CharacterAttributeName.Health;
    public const int Hp = (int)CharacterAttributeName.Health;
    public const int hp = (int)CharacterAttributeName.Health;
    /// <summary>
    /// Charge, Element and Special all read the element attack attribute, not a separate value of
    /// their own.
    /// </summary>
    public const int Charge = (int)CharacterAttributeName.ElementAttack;
    public const int Element = (int)CharacterAttributeName.ElementAttack;
    public const int Special = (int)CharacterAttributeName.ElementAttack;
    /// <summary>
    /// Speed and MOVE_SPD are the same MovementSpeed index.
    /// </summary>
    public const int Speed = (int)CharacterAttributeName.MovementSpeed;
    public const int MOVE_SPD = (int)CharacterAttributeName.MovementSpeed;
    public const int AttackInterval = (int)CharacterAttributeName.AttackInterval;
    public const int defence = (int)CharacterAttributeName.Armor;
    /// <summary>
    /// Crit names the crit damage index, like CriticalMultiplier and criticalDamage; the chance is
    /// the separate CritChance below.
    /// </summary>
    public const int Crit = (int)CharacterAttributeName.CritDamage;
    public const int CriticalMultiplier = (int)CharacterAttributeName.CritDamage;
    public const int criticalDamage = (int)CharacterAttributeName.CritDamage;
    public const int CritChance = (int)CharacterAttributeName.CritChance;
    /// <summary>
    /// The skill cooldown reduction multiplier reads the SkillCooldown attribute.
    /// </summary>
    public const int SkillCdReductionMultiplier = (int)CharacterAttributeName.SkillCooldown;
    public const int fireResistance = (int)CharacterAttributeName.ElementResistance_Fire;
    /// <summary>
    /// The element names differ from the enum: ice maps to the Water resistance, thunder to
    /// Electricity and wind to Nature.
    /// </summary>
    public const int iceResistance = (int)CharacterAttributeName.ElementResistance_Water;
    public const int thunderResistance = (int)CharacterAttributeName.ElementResistance_Electricity;
    public const int windResistance = (int)CharacterAttributeName.ElementResistance_Nature;
    /// <summary>
    /// Life regeneration reads the Regeneration attribute.
    /// </summary>
    public const int lifeRegenerate = (int)CharacterAttributeName.Regeneration;
}

/// <summary>
/// How DamageCalculator turns a Param into damage: scaled by the attacker's attack, a fixed value,
/// or a share of the defender's max or current HP.
/// </summary>
public enum DamageMode
{
    damageMultiplier,
    fixedValue,
    maxHpMultiplier,
    currentHpMultiplier,
}

/// <summary>
/// none (also spelt None) is the default of every field and means no effect.
/// </summary>
public enum BattleEffectName
{
    none,
    burn,
    frozen,
    chill,
    shock,
    poisoned,
    dance,
    accelerate,
    fury,
    blind,
    dimish,
    timestop,
    oil,
    antigravity,
    reduceDefense,
    charm,
    voided,
    reverse,
    energySucker,
    minimizer,
    tank,
    lost,
    exorcised,

    None = none,
}

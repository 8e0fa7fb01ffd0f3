/// <summary>
/// Flags: an effect may have several genres, and immunities are masks of them.
/// </summary>
[System.Flags]
public enum BattleEffectGenre
{
    none = 0,
    debuff = 1,
    faint = 2,
    physics = 4,
    speedMod = 8,
    blind = 16,
    dot = 32,
    dance = 64,
}

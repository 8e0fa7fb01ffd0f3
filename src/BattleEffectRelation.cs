/// <summary>
/// How an effect already on a target meets a new one of another name. strong: the one on the target
/// holds and the new one is dropped; weak: the one on the target gives way; none: both stay.
/// A faint (freeze, shock, ...) holds against another faint or a dance, and replaces a speed
/// change or a dance (a chill grown into a freeze ends the chill). A physics effect holds against
/// another physics effect. Genres are flags, so any shared bit counts.
/// </summary>
public static class BattleEffectRelation
{
    public static Relation GetBattleEffectRelation(BattleEffectGenre existing, BattleEffectGenre incoming)
    {
        if (Has(existing, BattleEffectGenre.faint) && Has(incoming, BattleEffectGenre.faint | BattleEffectGenre.dance))
            return Relation.strong;
        if (Has(existing, BattleEffectGenre.physics) && Has(incoming, BattleEffectGenre.physics))
            return Relation.strong;
        if (Has(existing, BattleEffectGenre.speedMod | BattleEffectGenre.dance) && Has(incoming, BattleEffectGenre.faint))
            return Relation.weak;
        return Relation.none;
    }

    static bool Has(BattleEffectGenre genre, BattleEffectGenre mask)
    {
        return (genre & mask) != BattleEffectGenre.none;
    }
}

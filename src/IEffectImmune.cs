using UnityEngine.EventSystems;

/// <summary>
/// Immunities of an object to genres of battle effects, or to all of them.
/// </summary>
public interface IEffectImmune : IEventSystemHandler
{
    bool ImmuneToAllEffects { get; set; }
    bool IsImmuneToEffect(BattleEffectGenre genre);
    void AddImmunedEffectGenere(BattleEffectGenre genre);
    void RemoveImmunedEffectGenere(BattleEffectGenre genre);
}

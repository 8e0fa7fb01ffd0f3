using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Holder of the battle effects on an object: effects are added, looked up, removed and killed
/// through it.
/// </summary>
public interface IEffectable : IEventSystemHandler
{
    List<BattleEffect> List { get; }
    void Add(BattleEffect effect, bool ignoreExistingEffect = false);
    bool ContainsEffect(BattleEffectName name);
    BattleEffect GetEffect(BattleEffectName name);
    void Remove(BattleEffect effect);
    void KillAll();
    void KillAll(Predicate<BattleEffect> match);
}

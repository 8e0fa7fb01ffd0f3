using UnityEngine.EventSystems;

/// <summary>
/// A character casting spells; its animation tells it when the spell hits and when it ends.
/// </summary>
public interface ISpellCaster : IEventSystemHandler
{
    bool isCastingSpell { get; set; }
    void StartCastSpell(int spellID = 0);
    void ExecuteSkill();
    void FinishCastSpell();
}

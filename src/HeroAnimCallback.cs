/*
 * Base relay for a hero model's animation events. It forwards spell-hit and spell-finished events
 * to the ISpellCaster on the parent object, and finished-animation names to the parent's
 * HeroAnimLogic, and it turns itself off outside BattleScene.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroAnimCallback : MonoBehaviour
{
    protected HeroSpellCaster spellCaster;

    // Use this for initialization
    void Awake()
    {
        spellCaster = GetComponentInParent<HeroSpellCaster>();
        // Turn off outside BattleScene
        if (!GlobalGameController.currentScene.Equals("BattleScene"))
        {
            this.enabled = false;
            return;
        }
    }

    protected virtual void OnEnable() { }

    /// <summary>
    /// Triggered when attacking target
    /// This function is for hero adventure
    /// </summary>
    public virtual void OnAttackAnimHit()
    { }

    public virtual void OnChargeAnimStart()
    { }
    
    public virtual void OnChargeAnimOver()
    { }

    public virtual void OnSpellAnimFinish()
    {
        // Turn off outside BattleScene
        if (!GlobalGameController.currentScene.Equals("BattleScene"))
        {
            this.enabled = false;
            return;
        }

        // ExecuteEvents targets only the direct parent object, so the caster and HeroAnimLogic
        // must sit on that exact object and not higher up.
        ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null,
            (_scaster, y) => _scaster.FinishCastSpell()
        );
    }

    /// <summary>
    /// Spell anim hit the cast spot
    /// </summary>
    public virtual void OnSpellAnimHit()
    {
        // ExecuteEvents skips objects without a matching receiver instead of throwing.
        ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null,
            (_scaster, y) => _scaster.ExecuteSkill()
        );
    }

    public virtual void OnAnimFinished(string animName)
    {
        ExecuteEvents.Execute<HeroAnimLogic>(transform.parent.gameObject, null,
            (x, y) => x.OnAnimFinished(animName)
        );
    }
}

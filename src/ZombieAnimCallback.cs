using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Relay on a zombie's model for its animation events: attack hits and ranged attack stages go to
/// the attacker on the parent object, spell events to its spell caster.
/// </summary>
public class ZombieAnimCallback : MonoBehaviour
{
    protected BasicCharacterRangeAttack rangedAttack;

    protected virtual void Awake()
    {
        rangedAttack = transform.parent.GetComponent<BasicCharacterRangeAttack>();
    }

    public virtual void OnAttackAnimHit()
    {
        ExecuteEvents.Execute<IAttackable>(transform.parent.gameObject, null, (x, y) =>
        {
            AbstracterCharacterAttackable attacker = x as AbstracterCharacterAttackable;
            if (attacker != null)
                attacker.OnAttackAnimHit();
        });
    }

    public virtual void OnRangedAttackPrepareAnimStart()
    {
        if (rangedAttack != null)
            rangedAttack.OnRangedAttackPrepareAnimStart();
    }

    public virtual void OnRangedAttackChargeAnimStart()
    {
        if (rangedAttack != null)
            rangedAttack.OnRangedAttackChargeAnimStart();
    }

    public virtual void OnSpellAnimHit()
    {
        ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null, (x, y) => x.ExecuteSkill());
    }

    public virtual void OnSpellAnimFinish()
    {
        ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null, (x, y) => x.FinishCastSpell());
    }
}

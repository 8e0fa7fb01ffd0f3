using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Damages what enters its trigger on damagableLayerWhenTouching. A fixed damage deals its value
/// as is; otherwise the value multiplies the owner's attack against the target.
/// </summary>
public class DamagableOnTouch : MonoBehaviour, IHasOwner<Character>
{
    /// <summary>
    /// 0 (no value) scales the damage with the owner's attack.
    /// </summary>
    public enum DamageMode
    {
        fix = 1
    }

    public LayerMask damagableLayerWhenTouching;
    public DamageMode damageMode;
    public float damage;

    protected Character owner;
    protected CalculatedDamageData calculatedDamageData;

    /// <summary>
    /// The damage value before any element relation.
    /// </summary>
    protected float defaultDamage { get { return damage; } }

    public void SetDamage(int _damage)
    {
        damage = _damage;
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(damagableLayerWhenTouching.value))
        {
            calculatedDamageData = CalculateDamage(other.gameObject);
            TouchTarget(other.gameObject);
        }
    }

    protected CalculatedDamageData CalculateDamage(GameObject target)
    {
        if (damageMode == DamageMode.fix)
            return new CalculatedDamageData(damage, Relation.none, false, gameObject);
        IAttributeContainerReference<Character> reference = target.GetComponent<IAttributeContainerReference<Character>>();
        return DamageCalculator.Calculate(owner, reference != null ? reference.GetClassInstance() : null, damage, gameObject, DamageCalculator.Param.Physic);
    }

    protected virtual void TouchTarget(GameObject target)
    {
        if (target == null)
            return;
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(calculatedDamageData, true));
    }
}

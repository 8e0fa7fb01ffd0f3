using UnityEngine;

/// <summary>
/// A touch damage shaped as a cone: only targets within angle degrees around its forward
/// direction are hit, except the one handed to applyToTarget.
/// </summary>
public class DamagableOnTouch_Angle : DamagableOnTouch_Ext
{
    public float angle = 90f;

    protected override void TouchTarget(GameObject target)
    {
        if (target == null)
            return;
        Vector3 direction = target.transform.position - transform.position;
        direction.y = 0f;
        if (Vector3.Angle(transform.forward, direction) <= angle * 0.5f)
            base.TouchTarget(target);
    }

    /// <summary>
    /// Hits the target whatever its direction.
    /// </summary>
    public void applyToTarget(GameObject target)
    {
        calculatedDamageData = CalculateDamage(target);
        base.TouchTarget(target);
    }
}

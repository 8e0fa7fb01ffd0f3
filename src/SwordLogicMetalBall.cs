using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A sword turning around a metal ball: whatever on hitLayer enters its trigger takes a hit with
/// the current hero as attacker, at most once per hitInterval seconds.
/// </summary>
public class SwordLogicMetalBall : MonoBehaviour
{
    public LayerMask hitLayer;
    public float damageMultiplier = 1f;
    public float hitInterval = 0.5f;
    public GameObject fx_hit;

    float lastHitTime = -99f;

    void OnTriggerEnter(Collider other)
    {
        if (!CustomMethods.HasLayer(other.gameObject, hitLayer.value) || Time.time - lastHitTime < hitInterval)
            return;
        lastHitTime = Time.time;
        IAttributeContainerReference<Character> reference = other.GetComponent<IAttributeContainerReference<Character>>();
        Character enemy = reference != null ? reference.GetClassInstance() : null;
        CalculatedDamageData damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, enemy, damageMultiplier, gameObject, DamageCalculator.Param.Physic);
        ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
        if (fx_hit != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position, fx_hit.transform.rotation);
    }
}

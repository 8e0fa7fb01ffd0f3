/*
 * Update waits for fireInterval to pass in scaled game time. FindNearestEnemy then picks the
 * closest living collider on the enemy layer, and Fire turns the head toward it, applies damage
 * worked out from the current hero through IOnAppyDamage, may add poison, and spawns the fire
 * effect at the target. lastFireTime is reset only when a shot goes off, so a turret left idle
 * fires as soon as an enemy comes into range.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A turret the cannon-guard skill sets on a bell: every fireInterval seconds it hits the nearest
/// enemy within attackRange with the current hero's attack, poisoning it when it may add its
/// special effect.
/// </summary>
public class CannonGuard : MonoBehaviour
{
    public float attackRange = 8f;
    public bool canAddSpecialEffect;
    public float fireInterval = 1f;
    public float damageMultiplier = 1f;
    public Transform turretHead;
    public GameObject fx_fire;

    /// <summary>
    /// Starting at -99 lets the first check pass at once: at time 0, 0 - (-99) = 99, which exceeds
    /// the default interval of 1.
    /// </summary>
    float lastFireTime = -99f;
    /// <summary>
    /// A reused buffer for the overlap query. Colliders beyond 32 are not returned, so in a crowd
    /// the nearest enemy can be left out.
    /// </summary>
    readonly Collider[] targets = new Collider[32];

    void Update()
    {
        if (Time.time - lastFireTime < fireInterval)
            return;
        GameObject target = FindNearestEnemy();
        if (target == null)
            return;
        lastFireTime = Time.time;
        Fire(target);
    }

    GameObject FindNearestEnemy()
    {
        int n = Physics.OverlapSphereNonAlloc(transform.position, attackRange, targets, GlobalSettings.enemyLayer);
        GameObject nearest = null;
        float nearestDistance = float.MaxValue;
        for (int i = 0; i < n; i++)
        {
            IHealth health = targets[i].GetComponent<IHealth>();
            if (health == null || health.IsDead)
                continue;
            // Squared distances order the same as real ones, so the square root is skipped.
            float distance = (targets[i].transform.position - transform.position).sqrMagnitude;
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = targets[i].gameObject;
            }
        }
        return nearest;
    }

    void Fire(GameObject target)
    {
        if (turretHead != null)
        {
            Vector3 direction = target.transform.position - turretHead.position;
            // Clearing y keeps the head turning only about the vertical axis. A target straight
            // above or below leaves a zero vector, which the next check skips.
            direction.y = 0f;
            if (direction != Vector3.zero)
                turretHead.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
        Character hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        IAttributeContainerReference<Character> reference = target.GetComponent<IAttributeContainerReference<Character>>();
        CalculatedDamageData damageData = DamageCalculator.Calculate(hero, reference != null ? reference.GetClassInstance() : null, damageMultiplier, gameObject, DamageCalculator.Param.Physic);
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData, true));
        if (canAddSpecialEffect && ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, hero);
            if (effect != null)
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect));
        }
        if (fx_fire != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_fire, target.transform.position, fx_fire.transform.rotation);
    }
}

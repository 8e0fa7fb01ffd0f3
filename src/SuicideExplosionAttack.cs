/*
 * Update checks the range while the character is activated, attackable, not yet exploded and has a
 * target. Once the target is within triggerDistance, Update sends the character's own death event.
 * OnDeath then damages each collider on attackableLayer inside explosionRadius, spawns the blast
 * effect and plays its sound. The exploded flag allows one blast per life, and OnEnable or
 * OnDisappear clear it so the object can blow up again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Attack of a suicide bomber: once its target is within attack range it dies, and its death,
/// whatever the cause, sets off an explosion that damages everything on attackableLayer within
/// explosionRadius.
/// </summary>
public class SuicideExplosionAttack : AbstracterCharacterAttackable, IDeath
{
    public float triggerDistance = 1f;
    public float explosionRadius = 3f;
    public GameObject fx_explosion;
    public AudioClip sfx_explosion;

    bool exploded;
    /// <summary>
    /// OverlapSphereNonAlloc fills at most these 32 slots, so any colliders in the blast beyond
    /// that are not hit.
    /// </summary>
    readonly Collider[] targetsInRange = new Collider[32];

    public override float AttackRange { get { return triggerDistance; } }

    protected override void OnEnable()
    {
        base.OnEnable();
        exploded = false;
    }

    protected override void Update()
    {
        base.Update();
        if (!isActivated || !isAttackable || exploded || attackTarget == null)
            return;
        if (IsTargetWithinAttackRange)
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath(0, true));
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // A second death event before the object is reset does nothing.
        if (exploded)
            return;
        exploded = true;
        Character owner = characterRef != null ? characterRef.GetClassInstance() : null;
        int n = Physics.OverlapSphereNonAlloc(transform.position, explosionRadius, targetsInRange, attackableLayer);
        for (int i = 0; i < n; i++)
        {
            GameObject target = targetsInRange[i].gameObject;
            // The bomber's own collider is skipped, so it never damages itself.
            if (target == gameObject)
                continue;
            IAttributeContainerReference<Character> reference = target.GetComponent<IAttributeContainerReference<Character>>();
            // The damage uses multiplier 1 and physical parameters; owner or target is passed as
            // null when no character reference is found.
            CalculatedDamageData damageData = DamageCalculator.Calculate(owner, reference != null ? reference.GetClassInstance() : null, 1f, gameObject, DamageCalculator.Param.Physic);
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData, true));
        }
        if (fx_explosion != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_explosion, transform.position, fx_explosion.transform.rotation);
        if (m_Audio != null && sfx_explosion != null)
            AudioManager.PlayAudio(m_Audio, sfx_explosion);
    }

    public void OnDisappear()
    {
        exploded = false;
    }
}

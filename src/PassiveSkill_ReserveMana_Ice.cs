/*
 * Adds ice element damage to every pinball hit on an enemy and, from level 3, drops a staggered
 * volley of projectiles onto direct hits. While enabled it listens to
 * PinballGameLogic.OnBallHitObject. Each enemy hit recomputes the element multiplier from the
 * current level and applies the damage to the struck target. On a direct hit it also starts a
 * coroutine on this component that spawns pooled projectiles, waiting projectile_shootInterval
 * seconds between them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ReserveMana_Ice : PassiveSkill_ReserveMana
{
    public GameObject fx_hit;
    public DamageCalculator.Param hitDamageParam;
    [Header("Fire Damage")]
    public float baseElemDamageMultiplier = 0.4f;
    public float elemDamageIncrement = 0.05f;
    private float ElementDamageMultiplier
    {
        // Grows from level 1: level 1 gives 0.4, and level 4 gives 0.4 + 3 × 0.05 = 0.55.
        get { return baseElemDamageMultiplier + (level - 1) * elemDamageIncrement; }
    }

    [Header("Lvl 3+")]
    public bool sendProjectileOnDirectShoot;
    public GameObject projectile_Prefab;
    public int baseProjectileAmount = 1;
    public int projectileAmountIncrement = 1;

    /// <summary>
    /// Counted from level 3, where the volley starts: level 3 fires 1 projectile, and level 5 fires
    /// 1 + 2 × 1 = 3.
    /// </summary>
    private int ProjectileAmount
    {
        get { return baseProjectileAmount + (level - 3) * projectileAmountIncrement; }
    }
    public float projectile_flyTime  = 30f;
    public float projectile_shootInterval = 0.1f;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            // Only switches the volley on. Lower levels leave the flag as it was.
            base.Level = value;
            if (level >= 3)
                sendProjectileOnDirectShoot = true;
        }
    }

    private CalculatedDamageData elemDamageData;

    protected override void OnEnable()
    {
        base.OnEnable();
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinballGameLogic, GameObject target, Vector3 hitPosition, bool directHit)
    {
        if (!target.HasLayer(GlobalSettings.enemyLayer))
            return;

        Character targetCharacter = null;
        var characterReference = target.GetComponent<IAttributeContainerReference<Character>>();
        if (characterReference != null)
            targetCharacter = characterReference.GetClassInstance();

        hitDamageParam.elementMultiplier = ElementDamageMultiplier;
        elemDamageData = DamageCalculator.Calculate(owner, targetCharacter, 1f, this.gameObject, hitDamageParam);
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(elemDamageData));

        if (sendProjectileOnDirectShoot && directHit)
            StartCoroutine(SpawnProjectiles(hitPosition + Vector3.up*15f, hitPosition, ProjectileAmount));

        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, hitPosition);
    }

    IEnumerator SpawnProjectiles(Vector3 startPos, Vector3 endPos, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            var projectile = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectile_Prefab, startPos, projectile_Prefab.transform.rotation);
            // Flattens the destination onto the ground plane at y = 0.
            endPos.y = 0f;

            // The pool may return null. That slot is then skipped but still waits out the
            // interval.
            if (projectile != null)
            {
                var projectileComponent = projectile.GetComponent<IAmmo>();
                projectileComponent.SetOwner(owner);
                // Owner and destination are assigned before IActive.SetActive(true) switches the
                // projectile on.
                projectileComponent.MoveTo(endPos, 1f, 10f);

                ExecuteEvents.Execute<IActive>(projectile, null, (x, y) => x.SetActive(true));
            }

            // With the defaults at level 5, three projectiles are spawned 0.1 s apart.
            yield return new WaitForSeconds(projectile_shootInterval);
        }
    }
}

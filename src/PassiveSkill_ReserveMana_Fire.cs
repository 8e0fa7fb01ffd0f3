/*
 * Adds fire element damage to every pinball hit on an enemy and, from level 3, an area blast
 * around direct hits. The handler listens to PinballGameLogic.OnBallHitObject only while the
 * component is enabled. On each enemy hit it rebuilds both damage results from the current level
 * and applies the element damage to the struck target. On a direct hit it then damages the other
 * enemies found in a sphere around the impact. Awake allocates the overlap buffer that the blast
 * uses.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ReserveMana_Fire : PassiveSkill_ReserveMana
{
    public GameObject fx_hit;
    public DamageCalculator.Param hitDamageParam;
    [Header("Fire Damage")]
    public float baseElemDamageMultiplier = 0.4f;
    public float elemDamageIncrement = 0.05f;
    /// <summary>
    /// Grows linearly from level 1: level 1 gives 0.4, and level 3 gives 0.4 + 2 × 0.05 = 0.5.
    /// </summary>
    private float ElementDamageMultiplier
    {
        get { return baseElemDamageMultiplier + (level - 1) * elemDamageIncrement; }
    }

    [Header("AOE Damage")]
    public bool doAoeOnDirectShoot;
    public DamageCalculator.Param aoeDamageParam;
    public float baseAoeDamageMultiplier = 1f;
    public float aoeDamageIncrement = 0.5f;
    /// <summary>
    /// Counted from level 3, the level that turns the blast on: level 3 gives 1, and level 5 gives
    /// 1 + 2 × 0.5 = 2. The value is written into aoeDamageParam.elementMultiplier.
    /// </summary>
    private float AoeDamageMultiplier
    {
        get { return baseAoeDamageMultiplier + (level - 3) * aoeDamageIncrement; }
    }

    public float baseAoeRadius = 2.5f;
    public float aoeRadiusIncrement = 0.5f;
    /// <summary>
    /// Also counted from level 3: level 3 gives a radius of 2.5, and level 4 gives 3.
    /// </summary>
    private float AoeRadius
    {
        get { return baseAoeRadius + (level - 3) * aoeRadiusIncrement; }
    }
    public GameObject fx_aoe;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            // The setter only switches the blast on. Below level 3 the flag keeps whatever value
            // it already had, including one set in the Inspector.
            base.Level = value;
            if (level >= 3)
                doAoeOnDirectShoot = true;
        }
    }

    private Collider[] aoe_heap;
    private CalculatedDamageData elemDamageData;
    private CalculatedDamageData aoeDamageData;

    protected override void Awake()
    {
        base.Awake();
        // The buffer holds at most five overlap results, and the struck target itself can fill one
        // of those slots.
        aoe_heap = new Collider[5];
    }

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
        aoeDamageParam.elementMultiplier = AoeDamageMultiplier;
        elemDamageData = DamageCalculator.Calculate(owner, targetCharacter, 1f, this.gameObject, hitDamageParam);
        // Both results are computed against the directly hit target on every enemy hit, even when
        // no blast follows. The blast then reuses aoeDamageData for each nearby enemy.
        aoeDamageData = DamageCalculator.Calculate(owner, targetCharacter, 1f, this.gameObject, aoeDamageParam);
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(elemDamageData));

        if (doAoeOnDirectShoot && directHit)
        {
            var fx_spawnPos = hitPosition;
            // Places the blast effect just above the ground instead of at the ball's height.
            fx_spawnPos.y = 0.1f;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_aoe, fx_spawnPos);

            int numberAffected = Physics.OverlapSphereNonAlloc(hitPosition, AoeRadius, aoe_heap, GlobalSettings.enemyLayer);
            for (int i = 0; i < numberAffected; i++)
            {
                var enemy = aoe_heap[i].gameObject;

                // The struck target already took element damage above, so the blast leaves it out.
                if (enemy == target)
                    continue;

                ExecuteEvents.Execute<IOnAppyDamage>(enemy, null, (x, y) => x.OnApplyDamage(aoeDamageData));
                // Each blasted enemy gets its own hit effect, raised one unit above its pivot.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, enemy.transform.position + Vector3.up);
            }
        }

        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, hitPosition);
    }
}

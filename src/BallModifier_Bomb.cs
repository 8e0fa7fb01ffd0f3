/*
 * Turns a ball into a bomb layer that spends stored energy to plant timed bombs on hit enemies.
 * AddCharge accumulates charge until a threshold and converts it into energy through AddEnergy,
 * capped by a level-based maximum, and HitTarget spends one unit through SpawnBomb and LoseEnergy.
 * Each unit of energy is shown as an indicator in a ring around the ball, and the animator's
 * isCharged flag and ball_fx follow whether any energy remains. Spawned bombs stay in existedBombs
 * until their explosion callback removes them; from level 4 a bomb may be mounted on a hat on the
 * target's head.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Bomb : BallModifier
{
    public ParticleSystem ball_fx;

    private int spawnBomb_energy;
    /// <summary>
    /// Partial charge toward the next energy unit; reset to 0 whenever energy is gained or spent,
    /// so leftover charge is discarded.
    /// </summary>
    private int chargeValue = 0;
    [Header("Bomb")]
    public int spawnBomb_maxEnergyCap_base = 1;
    public int spawnBomb_maxEnergyCap_growth = 1;
    public int chargeThreshold = 5;
    public GameObject bomb_prefab;

    public float delayExplosionTime_base = 4f;
    public float delayExplosionTime_reduction = -0.2f;
    public float bombDamageMultiplier_base = 1.5f;
    public float bombDamageMultiplier_growth = 0.3f;

    private Animator ball_anim;
    private int ball_anim_hash_isCharged;
    private int ball_anim_hash_trigger;
    private List<GameObject> existedBombs;

    /// <summary>
    /// Radius of the horizontal circle around the ball in which fallback bombs are dropped.
    /// </summary>
    private float spawnBombRadius = 0.5f;
    private float lastSpawnBombTime = -99f;

    [Header("Incendiary")]
    public SkillGrowableValue_Int incendiary_duration;

    [Header("Charge Indicator")]
    public GameObject fx_chargeIndicatorPrefab;
    public Transform fx_chargeIndicatorGroup;
    public float fx_chargeIndicatorPositionOffset = 1f;

    [Header("Hat")]
    public bool hat_enabled = false;
    public GameObject hat_prefab;

    /// <summary>
    /// Integer division makes the cap grow every second level: with defaults, levels 1 and 2 give
    /// 1, levels 3 and 4 give 2, level 5 gives 3.
    /// </summary>
    private int spawnBomb_maxEnergyCap
    {
        get
        {
            return spawnBomb_maxEnergyCap_base + ((level - 1) / 2) * spawnBomb_maxEnergyCap_growth;
        }
    }

    /// <summary>
    /// The reduction is negative, so the fuse shortens with level: level 5 gives 4 + 4 × -0.2 = 3.2
    /// seconds.
    /// </summary>
    private float delayExplosionTime
    {
        get
        {
            return delayExplosionTime_base + (level - 1) * delayExplosionTime_reduction;
        }
    }

    /// <summary>
    /// Level 3 gives 1.5 + 2 × 0.3 = 2.1, written into each bomb's element multiplier in SpawnBomb.
    /// </summary>
    private float BombDamageMultiplier
    {
        get
        {
            return bombDamageMultiplier_base + (level - 1) * bombDamageMultiplier_growth;
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // Hat mounting is switched on at level 4, and this setter never switches it off.
            if (level >= 4)
                hat_enabled = true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        existedBombs = new List<GameObject>(10);

        ignoreNormalBounceBallHitModifier = true;
        ball_anim_hash_isCharged = Animator.StringToHash("isCharged");
        ball_anim_hash_trigger = Animator.StringToHash("Trigger");
        ball_anim = (pinballGameLogic).GetComponentInChildren<Animator>();

        // Reserves 30 burn effects in the effect pool ahead of incendiary bombs.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);

        // The ball starts fully charged.
        AddEnergy(spawnBomb_maxEnergyCap);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (fx_chargeIndicatorGroup != null)
        {
            // The ring is detached from the ball so it does not inherit the rolling ball's
            // rotation; Update copies only the position each frame.
            fx_chargeIndicatorGroup.transform.SetParent(null);
            fx_chargeIndicatorGroup.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (fx_chargeIndicatorGroup != null)
        {
            fx_chargeIndicatorGroup.gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (fx_chargeIndicatorGroup != null)
        {
            fx_chargeIndicatorGroup.transform.position = transform.position;
        }
    }

    private int GetExistingBombAmount()
    {
        int existingBombAmount = 0;
        // Walks backwards so RemoveAt does not shift entries not yet visited; null or inactive
        // bombs are pruned while active ones are counted.
        for (int i = existedBombs.Count - 1; i >= 0; i--)
        {
            GameObject bomb = existedBombs[i];
            if (bomb != null && bomb.activeSelf)
            {
                existingBombAmount++;
            }
            else
            {
                existedBombs.RemoveAt(i);
            }
        }
        return existingBombAmount;
    }

    private void AddEnergy(int energy)
    {
        // Does nothing at the cap; otherwise the amount is clamped to the free room, e.g. cap 2
        // with 1 stored and 3 offered adds only 1.
        if (spawnBomb_energy < spawnBomb_maxEnergyCap)
        {
            energy = Mathf.Min(spawnBomb_maxEnergyCap - spawnBomb_energy, energy);
            spawnBomb_energy += energy;
            if (spawnBomb_energy >= 1)
            {
                ball_anim.SetBool(ball_anim_hash_isCharged, true);
                if (ball_fx != null && !ball_fx.isPlaying)
                {
                    ball_fx.Play();
                }
            }

            // One indicator is spawned per unit actually added, then the ring is respaced.
            for (int i = 0; i < energy; i++)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_chargeIndicatorPrefab, fx_chargeIndicatorGroup.transform.position, fx_chargeIndicatorGroup);
            }
            AdjustChargeIndicatorAlignment();
        }
    }

    private void LoseEnergy()
    {
        // Also resets partial charge, so progress toward the next unit is lost whenever a bomb is
        // placed.
        if (spawnBomb_energy >= 0)
        {
            spawnBomb_energy--;
            chargeValue = 0;

            int childCount = fx_chargeIndicatorGroup.childCount;
            if (childCount > 0)
            {
                // The last indicator in the ring is handed back to the pool.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_chargeIndicatorGroup.GetChild(childCount - 1).gameObject);
                AdjustChargeIndicatorAlignment();
            }
            if (spawnBomb_energy == 0)
            {
                ball_anim.SetBool(ball_anim_hash_isCharged, false);
                if (ball_fx != null)
                {
                    ball_fx.Pause();
                }
            }
        }
    }

    private void AdjustChargeIndicatorAlignment()
    {
        int count = fx_chargeIndicatorGroup.childCount;
        // An empty ring returns early, which also avoids dividing by zero. Spacing uses integer
        // division: 3 indicators sit at 0°, 120° and 240°, while 7 step by 51°, leaving a small
        // gap before the first.
        if (count <= 0)
        {
            return;
        }
        int interval = 360 / count;
        for (int i = 0; i < count; i++)
        {
            fx_chargeIndicatorGroup.GetChild(i).localPosition = Quaternion.Euler(0, i * interval, 0) * Vector3.forward * fx_chargeIndicatorPositionOffset;
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        // Only targets on hitLayer get a bomb, only while energy is stored, and energy is spent
        // only if a bomb was actually spawned.
        if (CustomMethods.HasLayer(target, hitLayer.value) && spawnBomb_energy > 0)
        {
            GameObject bomb = SpawnBomb(target);
            if (bomb != null)
            {
                LoseEnergy();
                lastSpawnBombTime = Time.time;
                existedBombs.Add(bomb);
                // The bomb is activated through IActive and, if it is a GenericBomb, subscribed
                // for its explosion callback and armed with the level-based fuse.
                ExecuteEvents.Execute<IActive>(bomb, null, delegate (IActive x, BaseEventData y) { x.SetActive(true); });

                GenericBomb b = bomb.GetComponent<GenericBomb>();
                if (b != null)
                {
                    b.OnGenericBombExplode += OnGenericBombExplode;
                    b.Explode(b.explosionData, delayExplosionTime);
                }
            }
        }
    }

    private GameObject SpawnBomb(GameObject target)
    {
        GameObject bomb = null;
        StickyBomb stickyBomb = null;

        // The hat path is tried only when hat mounting is enabled; if it yields no bomb, the
        // ground fallback below runs.
        if (hat_enabled)
        {
            GenericCharacterBody body = target.GetComponent<GenericCharacterBody>();
            IHealth health = target.GetComponent<IHealth>();

            // Only install on the hat of the first hit target
            if (body != null && body.hat != null && body.hat.childCount <= 0 && health != null && !health.IsDead)
            {
                // A null anywhere along the hat chain is logged and any bomb already spawned is
                // returned to the pool, so the ground fallback below places one instead.
                try
                {
                    GameObject hat = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hat_prefab, body.hat.position, body.hat);
                    bomb = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, hat.transform.position, bomb_prefab.transform.rotation, hat.transform);
                    hat.GetComponent<WatermelonHat>().InstallBomb(target, bomb, target.GetComponent<DamagableLogic>(), body.hat);
                    stickyBomb = bomb.GetComponent<StickyBomb>();
                    stickyBomb.OnInstalled();
                }
                catch (System.NullReferenceException)
                {
                    Debug.LogErrorFormat("Failed to spawn the bomb hat on target [{0}]'s head.", target.name);
                    if (bomb != null)
                    {
                        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(bomb);
                        bomb = null;
                    }
                }
            }
        }

        if (!bomb)
        {
            // The fallback bomb lands at a random horizontal point within spawnBombRadius of the
            // ball, parented to the current stage and told its install failed.
            Vector3 spawnPosition = CustomMethods.RandomHorizontalPointInsideUnit(pinballGameLogic.transform.position, spawnBombRadius, 0.1f);
            bomb = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, spawnPosition, bomb_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            stickyBomb = bomb.GetComponent<StickyBomb>();
            stickyBomb.OnInstallFailed();
        }

        if (stickyBomb != null)
        {
            stickyBomb.damageParam.elementMultiplier = BombDamageMultiplier;
            stickyBomb.SetOwner(owner);
            // From the incendiary unlock level on, the bomb also applies burn of degree 1 for that
            // level's duration.
            if (level >= incendiary_duration.level)
            {
                stickyBomb.elementalEffect = BattleEffectName.burn;
                stickyBomb.elementalEffectParam.initDegree = 1;
                stickyBomb.elementalEffectParam.duration = incendiary_duration.finalValue(level);
            }
        }
        // Restarts the trigger animation from its beginning on every spawn.
        ball_anim.Play(ball_anim_hash_trigger, -1, 0f);
        return bomb;
    }

    /// <summary>
    /// Detonates every tracked active bomb at once with no delay, then forgets all of them.
    /// </summary>
    private void ClearBomb()
    {
        for (int i = 0; i < existedBombs.Count; i++)
        {
            GameObject bomb = existedBombs[i];
            if (bomb != null && bomb.activeSelf)
            {
                IBomb iBomb = bomb.GetComponent<IBomb>();
                if (iBomb != null)
                {
                    iBomb.Explode(0);
                }
            }
        }
        existedBombs.Clear();
    }

    public override void AddCharge(int _chargeValue)
    {
        base.AddCharge(_chargeValue);
        if (spawnBomb_energy < spawnBomb_maxEnergyCap)
        {
            chargeValue += _chargeValue;

            // The first unit after running dry is one charge cheaper: with threshold 5, energy 0
            // needs 4 charge and later units need 5.
            int threshold = chargeThreshold;
            if (spawnBomb_energy == 0)
            {
                threshold--;
            }

            if (chargeValue >= threshold)
            {
                AddEnergy(1);
                chargeValue = 0;
            }
        }
    }

    private void OnGenericBombExplode(GenericBomb bomb)
    {
        // Clearing the whole delegate keeps a pooled bomb that is spawned again from calling this
        // handler twice, since HitTarget subscribes on every spawn.
        bomb.OnGenericBombExplode = null;
        if (existedBombs.Contains(bomb.gameObject))
        {
            existedBombs.Remove(bomb.gameObject);
        }
    }
}

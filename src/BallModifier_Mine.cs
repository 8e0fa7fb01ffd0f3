/*
 * Lets the ball plant timed bombs using a level-capped energy count. Energy is spent by pressing
 * both flippers within two frames while the ball is not centered between them, and not within
 * install_delayAfterMidlineShoot of a both-flippers event. Each spawned bomb detonates after a
 * level-scaled delay and gives one energy back when it explodes. Pooled indicator objects under
 * fx_chargeIndicatorGroup show the energy and trail the ball as a chain, and an Animator bool
 * marks the charged state. From triggerBomb_level, holding both flippers while bombs exist fills a
 * timer bar and then explodes them all at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BallModifier_Mine : BallModifier
{
    public int spawnBomb_maxEnergyCap_base = 1;
    public int spawnBomb_maxEnergyCap_growth = 1;
    public float delayExplosionTime_base = 4.5f;
    public float delayExplosionTime_reduction = -0.3f;
    public float bombDamageMultiplier_base = 1.5f;
    public float bombDamageMultiplier_growth = 0.3f;
    public float install_delayAfterMidlineShoot = 0.3f;
    private float lastSpawnBombTime = -99;
    private int spawnBomb_energy;
    /// <summary>
    /// Frame numbers of each flipper's latest press-down. They drive the simultaneous-press test
    /// and block trigger preparation for 5 frames after a press.
    /// </summary>
    private int install_lastLeftFlipperFrame;
    private int install_lastRightFlipperFrame;
    private float install_lastMidlineShootTime;
    private Animator ball_anim;
    private int ball_anim_hash_isCharged;
    [Header("Bomb")]
    public GameObject bomb_prefab;

    [Header("Charge Indicator")]
    public GameObject fx_chargeIndicatorPrefab;
    public Transform fx_chargeIndicatorGroup;
    public float fx_chargeIndicatorPositionOffset = 1.0f;
    public int fx_chargeIndicatorSmooth = 10;
    private List<GameObject> existedBombs;

    [Header("Trigger Explosion")]
    public int triggerBomb_level = 4;
    public float triggerBomb_duration_base = 1.0f;
    public float triggerBomb_duration_growth = -0.5f;
    public bool triggerBomb_preparing;
    public float triggerBomb_startPrepareTime;
    [Header("Timer UI")]
    public GameObject triggerBomb_timer_prefab;
    private UIBar triggerBomb_timer_instance;
    public Vector3 triggerBomb_timer_posOffset;
    public Color triggerBomb_timer_color = Color.green;

    [Header("Armer-Pierce")]
    public SkillGrowableValue_Int pierce_value;
    public int pierce_duration = 10;


    [Header("Ball Physics")]
    public float ball_maxVelocityMultiplier = 0.6f;
    public float ball_limitVelocityTime = 0.05f;
    public float ball_limitVelocity = 0.4f;
    private AttributeModifier ball_maxVelocityModifier;
    private float limitBallVelocityTimer;

    #region Properties
    private int spawnBomb_maxEnergyCap
    {
        // Integer division makes the cap step every two levels; with base 1 and growth 1, levels
        // 1–2 give 1, levels 3–4 give 2, and level 5 gives 3.
        get { return spawnBomb_maxEnergyCap_base + (level - 1) / 2 * spawnBomb_maxEnergyCap_growth; }
    }
    private float delayExplosionTime
    {
        // The reduction is negative, so the delay shortens per level: level 1 gives 4.5 s and
        // level 4 gives 4.5 − 0.9 = 3.6 s.
        get { return delayExplosionTime_base + (level - 1) * delayExplosionTime_reduction; }
    }
    private float BombDamageMultiplier
    {
        // Level 3 gives 1.5 + 2 × 0.3 = 2.1.
        get { return bombDamageMultiplier_base + (level - 1) * bombDamageMultiplier_growth; }
    }
    public float triggerBomb_duration
    {
        get
        {
            if (level < triggerBomb_level) return 1;
            // Starting from triggerBomb_level the hold time shrinks, with a floor of 0.1; with
            // defaults, level 4 gives 1.0, level 5 gives 0.5, and level 6 gives 0, which is
            // clamped to 0.1.
            return Mathf.Max(0.1f, triggerBomb_duration_base + (level - triggerBomb_level) * triggerBomb_duration_growth);
        }
    }
    #endregion

    #region Initialization
    protected override void Awake()
    {
        base.Awake();
        existedBombs = new List<GameObject>(10);
        ignoreNormalBounceBallHitModifier = true;
        ball_anim_hash_isCharged = Animator.StringToHash("isCharged");
        // Must be set before AddEnergy below, which writes the charged flag to this Animator.
        ball_anim = pinballGameLogic.GetComponentInChildren<Animator>();
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);
        ball_maxVelocityModifier = new AttributeModifier(ball_maxVelocityMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);

        // The ball starts at full energy, spawning one indicator per unit.
        AddEnergy(spawnBomb_maxEnergyCap);
        if (triggerBomb_timer_prefab != null)
        {
            // The timer bar lives under the world UI, not the ball, and stays hidden until
            // preparation starts.
            triggerBomb_timer_instance = Instantiate(triggerBomb_timer_prefab, SingleInstance<WorldUILogic>.Instance.transform).GetComponent<UIBar>();
            triggerBomb_timer_instance.realFill.color = triggerBomb_timer_color;
            triggerBomb_timer_instance.gameObject.SetActive(false);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Clears any preparation left over, because OnDisable only hides the timer and does not
        // reset the preparing flag.
        CancelPrepareToTriggerAllBomb();
        if (fx_chargeIndicatorGroup != null)
        {
            // Detached from the ball so the indicators move in world space and follow the ball
            // with lag in Update.
            fx_chargeIndicatorGroup.transform.SetParent(null);
            fx_chargeIndicatorGroup.gameObject.SetActive(true);
        }
        pinballPhysicLogic.MaxSpeedAttribute.AddModifier(ball_maxVelocityModifier);
        FlipperPhysicalLogic.OnBothFlippersPressed += FlipperPhysicalLogic_OnBothFlippersPressed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (fx_chargeIndicatorGroup != null)
        {
            fx_chargeIndicatorGroup.gameObject.SetActive(false);
        }
        pinballPhysicLogic.MaxSpeedAttribute.RemoveModifier(ball_maxVelocityModifier);
        FlipperPhysicalLogic.OnBothFlippersPressed -= FlipperPhysicalLogic_OnBothFlippersPressed;
        if (triggerBomb_timer_instance != null)
        {
            triggerBomb_timer_instance.gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();


        if (Time.time - install_lastMidlineShootTime > install_delayAfterMidlineShoot)
        {
            // bomb spawning
            if (pinballPhysicLogic.IsAtCenterOfBothFlippers == false && spawnBomb_energy > 0)
            {
                InputController input = SingleInstance<InputController>.Instance;
                if (input.IsPressingLeftDown)
                {
                    install_lastLeftFlipperFrame = Time.frameCount;
                }
                if (input.IsPressingRightDown)
                {
                    install_lastRightFlipperFrame = Time.frameCount;
                }
                // Passes when the two press-downs are at most 2 frames apart in total and one
                // happened this frame. Both this frame gives 0, one frame apart gives 1, and two
                // apart gives 2; three apart fails. A pair therefore spawns only one bomb, since
                // on the next frame neither press is current.
                if (Time.frameCount - install_lastLeftFlipperFrame + Time.frameCount - install_lastRightFlipperFrame <= 2
                    && (install_lastLeftFlipperFrame == Time.frameCount || install_lastRightFlipperFrame == Time.frameCount))
                {
                    // 如果按下两个flipper，但钢珠还没进入两个flipper中线区域，就结夹，然后在钢珠中心附近生成一个炸弹
                    SpawnBomb();
                }
            }
        }

        if (level >= triggerBomb_level)
        {
            InputController input = SingleInstance<InputController>.Instance;
            // Uses held state, not press-down: holding both flippers with bombs present starts or
            // continues preparation, and anything else cancels it.
            if (existedBombs.Count > 0 && input.IsPressingLeft && input.IsPressingRight)
            {
                if (triggerBomb_preparing)
                {
                    if (Time.time - triggerBomb_startPrepareTime > triggerBomb_duration)
                    {
                        // Cancels first so the timer bar is hidden before every bomb explodes.
                        CancelPrepareToTriggerAllBomb();
                        TriggerAllBombs();
                    }
                }
                else
                {
                    EnterPrepareToTriggerAllBombs();
                }
            }
            else
            {
                CancelPrepareToTriggerAllBomb();
            }

            if (triggerBomb_timer_instance != null && triggerBomb_timer_instance.gameObject.activeSelf)
            {
                triggerBomb_timer_instance.transform.position = pinballGameLogic.transform.position + triggerBomb_timer_posOffset;
                if (triggerBomb_preparing)
                {
                    // Fill goes from 0 to 1 over triggerBomb_duration and is clamped once the time
                    // is exceeded.
                    triggerBomb_timer_instance.SetValue(Mathf.Clamp01((Time.time - triggerBomb_startPrepareTime) / triggerBomb_duration));
                }
            }
        }


        // The limit window only runs while grounded; leaving the ground zeroes the timer and ends
        // the limit early.
        if (limitBallVelocityTimer > 0 && pinballPhysicLogic.IsOnGround)
        {
            LimitBallVelocity();
            limitBallVelocityTimer -= Time.deltaTime;
        }
        else
        {
            limitBallVelocityTimer = 0;
        }

        if (fx_chargeIndicatorGroup != null)
        {
            int chargeIndicatorCount = fx_chargeIndicatorGroup.childCount;
            for (int i = 0; i < chargeIndicatorCount; i++)
            {
                Transform child = fx_chargeIndicatorGroup.GetChild(i);
                // Indicators within fx_chargeIndicatorPositionOffset of the ball stay put.
                // Otherwise the first one moves toward the ball and each later one toward the one
                // before it, making a trailing chain. With smooth 10 at 60 fps each step covers
                // about 0.17 of the gap.
                if ((child.position - transform.position).sqrMagnitude < fx_chargeIndicatorPositionOffset * fx_chargeIndicatorPositionOffset) continue;
                Vector3 targetPos = transform.position;
                if (i > 0)
                {
                    targetPos = fx_chargeIndicatorGroup.GetChild(i - 1).position;
                }
                child.transform.position = Vector3.Slerp(child.transform.position, targetPos, fx_chargeIndicatorSmooth * Time.deltaTime);
            }
        }
    }
    #endregion

    #region Energy

    /// <summary>
    /// 获取当前存在的炸弹数量。同时清理坏死的炸弹
    /// </summary>
    private int GetExistingBombAmount()
    {
        int existingBombCount = 0;
        // Walks backward so RemoveAt does not skip entries. Each null or inactive bomb is dropped
        // and refunds one energy, while live ones are counted.
        for (int i = existedBombs.Count - 1; i >= 0; i--)
        {
            GameObject obj = existedBombs[i];
            if (obj != null && obj.activeSelf)
            {
                existingBombCount++;
            }
            else
            {
                // bomb removed
                existedBombs.RemoveAt(i);
                AddEnergy(1);
            }
        }
        return existingBombCount;
    }

    private void AddEnergy(int energy)
    {
        if (spawnBomb_energy < spawnBomb_maxEnergyCap)
        {
            // Adds only up to the cap; with cap 2, energy 1 and a request of 3, just 1 is added.
            energy = Mathf.Min(spawnBomb_maxEnergyCap - spawnBomb_energy, energy);
            spawnBomb_energy += energy;
            if (spawnBomb_energy == 1)
            {
                ball_anim.SetBool(ball_anim_hash_isCharged, true);
            }
            for (int i = 0; i < energy; i++)
            {
                // One pooled indicator per added unit, parented under the indicator group.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_chargeIndicatorPrefab, transform.position, fx_chargeIndicatorGroup);
            }
        }
    }

    private void LoseEnergy()
    {
        if (spawnBomb_energy >= 0)
        {
            spawnBomb_energy--;
            // Returns the group's last indicator to the pool, if any, so the number of indicators
            // follows the energy count.
            int childCount = fx_chargeIndicatorGroup.childCount;
            if (childCount > 0)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_chargeIndicatorGroup.GetChild(childCount - 1).gameObject);
            }
            if (spawnBomb_energy == 0)
            {
                ball_anim.SetBool(ball_anim_hash_isCharged, false);
            }
        }
    }

    /// <summary>
    /// 设置指示器位置
    /// </summary>
    private void AdjustChargeIndicatorAlignment()
    {
        int childCount = fx_chargeIndicatorGroup.childCount;
        if (childCount <= 0) return;
        // Integer step angle spreads the indicators in a ring of radius
        // fx_chargeIndicatorPositionOffset: 3 indicators sit 120° apart, and 7 use 51° steps.
        int angle = 360 / childCount;
        for (int i = 0; i < childCount; i++)
        {
            fx_chargeIndicatorGroup.GetChild(i).localPosition = Quaternion.Euler(0, i * angle, 0) * Vector3.forward * fx_chargeIndicatorPositionOffset;
        }
    }
    #endregion

    #region Interactions

    private void FlipperPhysicalLogic_OnBothFlippersPressed()
    {
        // Marks a both-flippers shot; Update blocks bomb spawning for
        // install_delayAfterMidlineShoot seconds after it.
        install_lastMidlineShootTime = Time.time;
    }

    /// <summary>
    /// 在钢珠附近随机位置生成炸弹
    /// </summary>
    private GameObject SpawnBomb()
    {
        GameObject bombObj = null;
        GenericBomb bomb = null;
        Vector3 bombSpawnPos = CustomMethods.RandomHorizontalPointInsideUnit(pinballGameLogic.transform.position);

        // Bombs are parented to the current stage rather than the ball, so they stay where they
        // were placed.
        bombObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, bombSpawnPos, bomb_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
        if (bombObj != null)
        {
            bomb = bombObj.GetComponent<GenericBomb>();
            if (bomb != null)
            {
                bomb.damageParam.elementMultiplier = BombDamageMultiplier;
                bomb.SetOwner(owner);
                // Subscribing here is how a bomb's explosion refunds energy and removes it from
                // existedBombs.
                bomb.OnGenericBombExplode += OnGenericBombExplode;
                bomb.Explode(bomb.explosionData, delayExplosionTime);
                // Armor pierce unlocks at pierce_value's level and adds a defense-reduction effect
                // with the level's strength.
                if (level >= pierce_value.level)
                {
                    bomb.elementalEffect = BattleEffectName.reduceDefense;
                    bomb.elementalEffectParam.duration = pierce_duration;
                    bomb.elementalEffectParam.initDegree = pierce_value.finalValue(level);
                }
            }
            // Energy is spent and the bomb is tracked whenever the pool returns an object, even if
            // it has no GenericBomb.
            LoseEnergy();
            lastSpawnBombTime = Time.time;
            existedBombs.Add(bombObj);
            ExecuteEvents.Execute<IActive>(bombObj, null, delegate (IActive x, BaseEventData y) { x.SetActive(true); });
        }
        return bombObj;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        // A direct shot hitting an enemy opens a short window (ball_limitVelocityTime) in which
        // Update caps the grounded ball's speed.
        if (target.gameObject.HasLayer(GlobalSettings.enemyLayer) && pinballGameLogic.IsDirectShoot)
        {
            limitBallVelocityTimer = ball_limitVelocityTime;
        }
    }

    private void LimitBallVelocity()
    {
        Vector3 velocity = pinballPhysicLogic.MyRigidBody.velocity;
        // Compares squared values to skip a square root, then keeps the direction while scaling
        // the speed down to ball_limitVelocity.
        if (velocity.sqrMagnitude > ball_limitVelocity * ball_limitVelocity)
        {
            pinballPhysicLogic.MyRigidBody.velocity = velocity.normalized * ball_limitVelocity;
        }
    }

    #endregion

    #region Trigger

    private void CancelPrepareToTriggerAllBomb()
    {
        if (triggerBomb_preparing)
        {
            triggerBomb_preparing = false;
            if (triggerBomb_timer_instance != null)
            {
                triggerBomb_timer_instance.gameObject.SetActive(false);
            }
        }
    }

    private void EnterPrepareToTriggerAllBombs()
    {
        // Preparation cannot start within 5 frames of either flipper's press-down. A fresh double
        // press that plants a bomb therefore starts the countdown only once it has been held
        // longer.
        if (!triggerBomb_preparing && Time.frameCount - install_lastLeftFlipperFrame > 5 && Time.frameCount - install_lastRightFlipperFrame > 5)
        {
            triggerBomb_preparing = true;
            triggerBomb_startPrepareTime = Time.time;
            if (triggerBomb_timer_instance != null)
            {
                triggerBomb_timer_instance.gameObject.SetActive(true);
            }
        }
    }

    private void TriggerAllBombs()
    {
        for (int i = existedBombs.Count - 1; i >= 0; i--)
        {
            GameObject obj = existedBombs[i];
            if (obj != null && obj.activeSelf)
            {
                // Explode(0) detonates at once; each bomb's own explode event then refunds energy
                // and removes it from the list.
                ExecuteEvents.Execute<IBomb>(obj, null, delegate (IBomb x, BaseEventData y) { x.Explode(0); });
            }
            else
            {
                // Dead entries are dropped here without an energy refund, unlike in
                // GetExistingBombAmount.
                existedBombs.RemoveAt(i);
            }
        }
    }
    #endregion



    private void OnGenericBombExplode(GenericBomb bomb)
    {
        // While disabled the event is ignored completely: no refund, the handler stays attached
        // and the list entry remains.
        if (!enabled) return;
        AddEnergy(1);
        // Setting the bomb's delegate to null detaches every handler, so a pooled bomb that is
        // reused later does not call back into this ball.
        bomb.OnGenericBombExplode = null;
        if (existedBombs.Contains(bomb.gameObject))
        {
            existedBombs.Remove(bomb.gameObject);
        }
    }
}

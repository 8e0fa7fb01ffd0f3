/*
 * Seals enemies with a stacking exorcised battle effect whenever the ball hits them or enters
 * their trigger, and builds on those seals in three ways. The Level setter sets the degree of new
 * seals and, from level 3, loads the ballify prefab. A direct-shot hit on a fully stacked seal may
 * convert a non-boss zombie through one shared ballify instance. Deaths of sealed enemies are
 * counted, and each threshold adds a stack to every sealed zombie. A static effect-added event
 * links every new exorcised effect using a level-based damage multiplier.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 驅除
/// 
/// 球體能夠驅除敵人
/// 每次觸碰都會驅除等級遞增的敵人
/// 驅除到一定程度時(滿條)會提昇被驅除目標的同步化機率(Link)
/// </summary>
public class BallModifier_Exorcise : BallModifier
{
    //Battle
    /// <summary>
    /// Best 40%
    /// </summary>
    [Header("Exorcise")]
    public BattleEffect.BasicParam exorcisedEffectParam;
    /// <summary>
    /// Counts sealed enemy deaths across the battle and is reset to zero whenever it reaches
    /// deathLink_threshold, so with a threshold of 5 every fifth sealed death triggers the group
    /// stack increase.
    /// </summary>
    private int deathLink_count;//計算被驅除殭屍的死亡次數

    //Ballify
    private GameObject ballifyPrefab;
    /// <summary>
    /// Spawned on first use and reused for every later conversion; it stays null after a failed
    /// spawn, so the next qualifying hit tries again.
    /// </summary>
    private BallifyLogicTalent ballifyInstance;

    //Petrify
    //Best 35%
    public BattleEffect.BasicParam petrify_effectParam;

    //Best 0.9
    public float exorciseDegree_base = 1;
    //Best 0.25
    public float exorciseDegree_growth = 0.5f;

    [Header("Link")]
    //Best 0.15
    public float linkDamage_base = 0.1f;
    //Best 0.05
    public float linkDamage_growth = 0.05f;

    [Header("Death Link")]
    //Best 5
    public int deathLink_level = 5;
    //Best 6
    public int deathLink_threshold = 5;

    [Header("Ballify")]
    //Best 3
    public int ballify_level = 3;
    //Best 50%
    public int ballify_chance_base = 40;
    //Best 30%
    public int ballify_chance_growth = 30;

    [Header("Petrify")]
    //Best 25%
    public int petrify_chance_base = 30;
    //Best 10%
    public int petrify_chance_growth = 15;

    #region Utility Properties
    /// <summary>
    /// 以驅除造成同步化的攻擊之傷害倍率
    /// </summary>
    private float linkDamageMultiplier { get { return linkDamage_base + ((level - 1) * linkDamage_growth); } }

    //Ballify
    private int ballify_chance
    {
        get
        {
            // Zero below level 3, then linear: with the default fields level 4 gives 40 + 1 * 30 =
            // 70 percent.
            if (level < 3)
                return 0;
            return ballify_chance_base + ((level - 3) * ballify_chance_growth);
        }
    }

    //Petrify
    private int petrify_chance
    {
        get
        {
            // Uses ballify_level as its threshold: with the defaults level 5 gives 30 + 2 * 15 =
            // 60.
            if (level < ballify_level)
                return 0;
            return petrify_chance_base + ((level - ballify_level) * petrify_chance_growth);
        }
    }
    #endregion

    #region Inherit Method
    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // With the defaults level 3 gives 1 + 2 * 0.5 = 2. AddSeal passes this parameter only
            // when it creates a seal, so only seals created after this assignment use the new
            // degree.
            exorcisedEffectParam.initDegree = exorciseDegree_base + ((level - 1)
                                                                * exorciseDegree_growth);

            if (level >= 3)
            {
                // Loaded once at level 3 or above; ballify_chance is zero below level 3, so
                // HitTarget reaches the spawn only after this load has been attempted.
                if (ballifyPrefab == null)
                {
                    ballifyPrefab = Resources.Load<GameObject>("Prefabs/Items/item_ballify_talent");
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ignoreNormalBounceBallHitModifier = true;
        // Pre-fills the shared pools so seals and time-stop effects can be taken without creating
        // them during play.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.exorcised, 30);
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.timestop, 20);
        // Added in Awake and removed in OnDestroy, so the link handler keeps running while the
        // component is disabled.
        EffectableObject.OnBattleEffectAdded += EffectableObject_OnBattleEffectAdded;
        
    }

    private void OnDestroy()
    {
        EffectableObject.OnBattleEffectAdded -= EffectableObject_OnBattleEffectAdded;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Attached only if the level already reaches deathLink_level when the component is
        // enabled, so a later level change takes effect at the next enable. OnDisable removes it
        // unconditionally, which C# allows even if it was never added.
        if (level >= deathLink_level)
        {
            DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        if (target.HasLayer(hitLayer.value))
        {
            var effectable = target.GetComponent<IEffectable>();

            if (effectable == null)
                return;
            // The seal is added or stacked before it is read back, so this hit itself counts
            // toward the full-stack check.
            AddSeal(effectable);

            var extIsSealed = effectable.GetEffect(BattleEffectName.exorcised);
            // Conversion needs a seal at full stack, a direct shot, a nonzero chance and at least
            // two living zombies.
            if (extIsSealed != null &&
                 extIsSealed.StackLevel >= extIsSealed.MaxStackLevel &&
                pinballGameLogic.IsDirectShoot == true &&
                ballify_chance > 0 &&
                SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 1)
            {
                // Integer Random.Range excludes its upper bound, so the roll runs from 0 to 100
                // and is compared with the percentage.
                if(Random.Range(0, 101) <= ballify_chance)
                {
                    var zombieLogic = target.GetComponent<ZombieLogic>();
                    var healthyLogic = target.GetComponent<IHealth>();
                    if(zombieLogic!=null && !zombieLogic.isBoss && healthyLogic!=null && !healthyLogic.IsDead )
                    {
                        effectable.KillAll();
                        #region Spawn Ballify Logic
                        if (ballifyInstance == null)
                        {
                            // A spawn failure is only logged and leaves ballifyInstance null, so
                            // the conversion below is skipped.
                            try
                            {
                                ballifyInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ballifyPrefab, Vector3.zero).GetComponent<BallifyLogicTalent>();
                            }
                            catch
                            {
                                Debug.LogErrorFormat("failed to instantiate a new instance with ballify logic.");
                            }
                        }
                        #endregion

                        if (ballifyInstance != null)
                        {

                            ballifyInstance.changeZombie(target,extIsSealed.StackLevel);
                        }
                    }
                }
            }
        }
    }

    void AddSeal(IEffectable effectable)
    {
        if (effectable != null)
        {
            var extIsSealed = effectable.GetEffect(BattleEffectName.exorcised);
            if (extIsSealed != null)
            {
                // An existing seal gains one stack instead of being replaced.
                extIsSealed.AddStack(1);
            }
            else
            {
                extIsSealed = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorcisedEffectParam, owner);
                // The pool may return null, in which case nothing is added.
                if (extIsSealed != null)
                    effectable.Add(extIsSealed, false);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(hitLayer.value))
        {
            var effectable = other.GetComponent<IEffectable>();
            // Trigger contacts only seal or stack; they never take the conversion roll that
            // HitTarget makes.
            AddSeal(effectable);
        }
    }

    #endregion

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {

        if (!sender.gameObject.HasLayer(GlobalSettings.enemyLayer))
            return;

        var effectable = sender.GetComponent<IEffectable>();
        if (effectable != null && effectable.ContainsEffect(BattleEffectName.exorcised))
        {
            // Only enemies still carrying a seal at death are counted.
            deathLink_count++;
            if (deathLink_count >= deathLink_threshold)
            {
                // The count is reset before the stage check, so a missing stage still uses up this
                // threshold.
                deathLink_count = 0;
                var stage = SingleInstance<BattleController>.Instance.CurrentStage;
                if (stage == null)
                    return;
                for (int i = 0; i < stage.alivedZombies.Count; i++)
                {
                    var zombie = stage.alivedZombies[i];
                    var zombieEffectable = zombie != null ? zombie.GetComponent<IEffectable>() : null;
                    // Zombies without a seal are skipped; each sealed one gains exactly one stack.
                    if (zombieEffectable != null && zombieEffectable.ContainsEffect(BattleEffectName.exorcised))
                    {
                        var seal = zombieEffectable.GetEffect(BattleEffectName.exorcised);

                        seal.AddStack(1);
                    }//if
                }//for
            }//if
        }//if
    }

    private void EffectableObject_OnBattleEffectAdded(EffectableObject effectable, BattleEffect effect)
    {
        // The event is static and reports effects added to any EffectableObject, so the handler
        // skips linking while this modifier's owner is missing or dead.
        if (owner == null || owner.MyHealth == null || owner.MyHealth.IsDead)
            return;
        // Any exorcised effect is linked, whoever created it; with the defaults level 3 gives a
        // multiplier of 0.1 + 2 * 0.05 = 0.2.
        if (effect != null && effect is BattleEffectExorcised)
        {
            ((BattleEffectExorcised)effect).LinkToOtherExorcisedObject(linkDamageMultiplier);
        }
    }//event end
}

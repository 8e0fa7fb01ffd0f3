/*
 * Extends the ball modifier with an antigravity skill whose strength scales with Level. HitTarget
 * puts an antigravity battle effect on an enemy, or adds a stack to one already there, unless a
 * shield or physics immunity prevents it. Static events from that effect call back into every
 * enabled instance. A lift deals damage scaled by the owner's Charge. A landing faints the zombie;
 * from level 3 it also deals tier-dependent drop damage, and at level 5 that damage spreads to
 * nearby enemies along with a hit stun. The Level setter precomputes the lift duration and faint
 * time and sets the static flag that allows lifts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Antigravity : BallModifier
{
    #region Variables

    /// <summary>
    /// These grow linearly from level 1 as base + perLevel × (Level − 1). For example, a base of 2
    /// with 0.5 per level gives 3 at level 3.
    /// </summary>
    [Header("Level 1-5")]
    public float baseLiftDuration;
    public float liftDurationPerLevel;
    public float baseDamageScale;
    public float damageScalePerLevel;
    public float baseFaintTime;
    public float faintTimePerLevel;

    /// <summary>
    /// These count from level 3 instead, as base + perLevel × (Level − 3), and are then multiplied
    /// by Charge; below level 3 the drop damage properties return 0.
    /// </summary>
    [Header("Level 3-5")]
    public float baseDamageScaleToNormal;
    public float damageScaleToNormalPerLevel;
    public float baseDamageScaleToElite;
    public float damageScaleToElitePerLevel;
    public float baseDamageScaleToMaster;
    public float damageScaleToMasterPerLevel;

    /// <summary>
    /// The radius is multiplied by the landed zombie's Y scale, so larger zombies reach farther.
    /// </summary>
    [Header("Level 5")]
    public float dropDamageRadius;
    public float affectedZombieHitStunTime;

    /// <summary>
    /// Set only by the Level setter, as is calculatedFaintTime.
    /// </summary>
    protected float calculatedLiftDuration;
    /// <summary>
    /// Recomputed on every read, so it follows the current Charge rather than a cached value.
    /// </summary>
    protected float calculatedLiftDamage { get { return (baseDamageScale + damageScalePerLevel * (Level - 1)) * owner.GetAttribute(AttributeType.Charge).CurrentValue; } }
    /// <summary>
    /// For example, a base of 2 with 1 per level at level 5 and a Charge of 100 gives (2 + 2) × 100
    /// = 400.
    /// </summary>
    protected float calculatedDropDamageToNormal { get { return Level >= 3 ? (baseDamageScaleToNormal + damageScaleToNormalPerLevel * (Level - 3)) * owner.GetAttribute(AttributeType.Charge).CurrentValue : 0f; } }
    protected float calculatedDropDamageToElite { get { return Level >= 3 ? (baseDamageScaleToElite + damageScaleToElitePerLevel * (Level - 3)) * owner.GetAttribute(AttributeType.Charge).CurrentValue : 0f; } }
    protected float calculatedDropDamageToMaster { get { return Level >= 3 ? (baseDamageScaleToMaster + damageScaleToMasterPerLevel * (Level - 3)) * owner.GetAttribute(AttributeType.Charge).CurrentValue : 0f; } }
    protected float calculatedFaintTime;

    public const string kw_appendElement = "ballMod_antigravity_appendElement";

    public GameObject fx_instance;
    private GameObject fx_prefab;

    /// <summary>
    /// Reused for every new effect; HitTarget overwrites its duration with calculatedLiftDuration
    /// before use.
    /// </summary>
    private BattleEffect.BasicParam antigravityEffectParam;

    private CalculatedDamageData elementDamage;
    
    #endregion
    protected override void Awake()
    {
        base.Awake();

        antigravityEffectParam.duration = 3f;
        antigravityEffectParam.initDegree = 0f;
        // Prepares 30 pooled instances of each of the two effects this skill uses.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.antigravity, 30);
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.voided, 30);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if(owner != null)
        {
            // Element damage is read from Charge when the modifier is enabled, not on each hit.
            elementDamage.damage = owner.GetAttribute(AttributeType.Charge).CurrentIntValue;
        }
        // The events are static, so every enabled instance handles every antigravity zombie;
        // OnDisable removes these handlers so that disabled modifiers stop receiving callbacks.
        BattleEffectAntigravity.OnDropZombie += onDropZombie;
        BattleEffectAntigravity.OnLiftZombie += onLiftZombie;
        BattleEffectAntigravity.OnZombieLand += onZombieLand;
    }

    private void OnDisable()
    {
        base.OnDisable();
        BattleEffectAntigravity.OnDropZombie -= onDropZombie;
        BattleEffectAntigravity.OnLiftZombie -= onLiftZombie;
        BattleEffectAntigravity.OnZombieLand -= onZombieLand;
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
            calculatedLiftDuration = baseLiftDuration + liftDurationPerLevel * (value - 1);

            calculatedFaintTime = baseFaintTime + faintTimePerLevel * (value - 1);
            // canLift is static, so the level most recently assigned on any instance decides for
            // all antigravity effects.
            if(value >= 3)
            {
                BattleEffectAntigravity.canLift = true;
            }
            else
            {
                BattleEffectAntigravity.canLift = false;
            }
        }
    }

    private void onDropZombie(GameObject target)
    {

    }

    private void onLiftZombie(GameObject target)
    {
        CalculatedDamageData theDamage = new CalculatedDamageData();
        theDamage.source = owner.MyGameObject;
        // The fractional part of the scaled Charge damage is truncated.
        theDamage.damage = (int)calculatedLiftDamage;
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(theDamage, true); });
    }

    private void onZombieLand(GameObject go)
    {
        if(Level >= 3)
        {
            // The buffer holds five colliders, so at most five enemies within range are processed.
            Collider[] affectedTargets = new Collider[5];
            var nHitObjs = Physics.OverlapSphereNonAlloc(go.transform.position, go.transform.localScale.y * dropDamageRadius, affectedTargets, GlobalSettings.enemyLayer);
            CalculatedDamageData dropDamage = new CalculatedDamageData();
            dropDamage.source = owner.MyGameObject;

            // Calculate rank of Zombie Dropped.
            int zombieDroppedRank = go.GetComponent<ZombieLogic>().Tier;

            // The damage follows the landed zombie's tier (1 or less is normal, 2 is elite,
            // anything higher is master), and that same value hits every affected enemy.
            if (zombieDroppedRank <= 1) {
                dropDamage.damage = (int)calculatedDropDamageToNormal;
            } else if (zombieDroppedRank == 2) {
                dropDamage.damage = (int)calculatedDropDamageToElite;
            } else {
                dropDamage.damage = (int)calculatedDropDamageToMaster;
            }

            for(int i = 0; i < nHitObjs; i++)
            {
                // The landed zombie is damaged only when it appears in the overlap results; other
                // enemies take damage and a stun only at level 5.
                if(affectedTargets[i].gameObject == go)
                {
                    if(Level >= 3)
                    {
                        ExecuteEvents.Execute<IOnAppyDamage>(affectedTargets[i].gameObject, null, (x, y) => { x.OnApplyDamage(dropDamage, true); });
                    }
                }
                else if(Level >= 5)
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(affectedTargets[i].gameObject, null, (x, y) => { x.OnApplyDamage(dropDamage, true); });
                    ExecuteEvents.Execute<IFaintable>(affectedTargets[i].gameObject, null, (x, y) => { x.EnterHitRecovery(affectedZombieHitStunTime, HitDegree.mid, HitAnimWay.normal, false); });
                }
            }
        }
        // The faint applies at every level, after any drop damage.
        ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => { x.EnterFaint(calculatedFaintTime); });
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        if(target.HasLayer(GlobalSettings.enemyLayer))
        {
            var ShieldOwner = target.GetComponent<IShieldOwner>();
            // A shielded enemy with stacks deactivates this modifier's object and skips the
            // effect; disabling also unsubscribes the event handlers.
            if(ShieldOwner != null && ShieldOwner.Shield != null && ShieldOwner.Shield.StackLevel > 0)
            {
                gameObject.SetActive(false);
                return;
            }



            //add effect
            if(ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                bool noEffect = false;
                var effectable = target.GetComponent<IEffectable>();
                var immune = target.GetComponent<IEffectImmune>();
                if(immune != null)
                {
                    // An enemy immune to physics effects gets no antigravity effect and takes
                    // element damage only when the keyword is set.
                    if(immune.IsImmuneToEffect(BattleEffectGenre.physics))
                    {
                        noEffect = true;
                    }
                }

                if(noEffect)
                {
                    if(Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_appendElement))
                        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(elementDamage, true); });
                }
                else
                {
                    // An existing effect gains one stack instead of a second instance. A new one
                    // comes from the pool with the level's lift duration, and a null from the pool
                    // adds nothing.
                    var effect = effectable.GetEffect(BattleEffectName.antigravity);
                    if(effect == null)
                    {
                        BattleEffect antigravityEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.antigravity, owner);
                        antigravityEffectParam.duration = calculatedLiftDuration;
                        antigravityEffectParam.initDegree = 0f;
                        if(antigravityEffect != null)
                        {
                            antigravityEffect.param = antigravityEffectParam;
                            antigravityEffect.Sender = owner;
                            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => { x.Add(antigravityEffect, false); });
                        }
                    }
                    else
                    {
                        effect.AddStack(1);
                    }
                }
            }
        }
    }
}

/*
 * Applies a burn effect to hit-layer targets that handle IEffectable, or adds one stack to the
 * burn they already have. The Level setter and Awake derive the burn's duration, tick interval
 * change, damage change and fire energy, and at max level switch to 20 stacks and an override
 * effect prefab. These values are copied into the burn only when it is created. A tint is pushed
 * onto the ball on enable and removed by name on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 引火
/// 
/// 球體在等級1觸碰敵人對其附加【燃燒】效果
/// 
/// 灼烧:一段时间内持续受到暗属性魔法伤害，两秒判定一次。
/// </summary>
public class BallModifier_Ignite : BallModifier
{
    [Header("Ignite")]
    public Color fireBallTintColor = new Color(1, 100 / 255f, 0);

    //Best 1.5s
    public float burnEffect_durationAdderPerLevel = 1.5f;

    //Best -0.15
    public float burnEffect_baseDamageMod = 0;
    //Best 0.05
    public float burnEffect_damageModIncrement = 0.05f;

    //Compute after init.
    protected BattleEffect.BasicParam burnEffect_param;
    //Best 4s
    public float burnEffect_baseDuration = 5f;
    //Best 1.5s
    public float burnEffect_durationIncrement = 1.5f;

    //Compute after init.
    protected float burnEffect_damageIntervalMod;

    public int burnEffect_maxStackLevel = 2;
    public int burnEffect_passFireEnergy = 1;

    protected EffectableObjectColorMod colorMod;

    public bool doOverrideBurnEffectFx;
    public GameObject override_fx_burn_prefab;

    #region Utility Methods
    /// <summary>
    /// With the defaults level 3 gives 0 + 2 * 0.05 = 0.1.
    /// </summary>
    float BurnEffectDamageMod { get { return burnEffect_baseDamageMod + (level - 1) * burnEffect_damageModIncrement; } }
    /// <summary>
    /// Used only in Awake; the Level setter recomputes the duration with
    /// burnEffect_durationAdderPerLevel instead of burnEffect_durationIncrement.
    /// </summary>
    float BurnEffectDuration { get { return burnEffect_baseDuration + ((level - 1) * burnEffect_durationIncrement); } }
    #endregion

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Recomputed from the base duration on every assignment.
            burnEffect_param.duration = burnEffect_baseDuration + (Level - 1) * burnEffect_durationAdderPerLevel;

            if (level >= 3)
            {
                burnEffect_passFireEnergy = 2;
            }

            // Shortens the burn tick interval as the level rises: level 3 gives -(2) * 0.05 =
            // -0.1.
            burnEffect_damageIntervalMod = -(level - 1) * 0.05f;

            // At max level burns can stack to 20 and may use the override effect prefab.
            if(Level >= this.maxLevel)
            {
                doOverrideBurnEffectFx= true;
                burnEffect_maxStackLevel = 20;
            }
        }
    }

    #region Inherit Method
    protected override void Awake()
    {
        base.Awake();

        colorMod = new EffectableObjectColorMod("ballModIgnite", true, Color.white, true, fireBallTintColor);

        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);

        // Initial values for use before any level is assigned; the Level setter overwrites the
        // duration.
        burnEffect_param.duration = BurnEffectDuration;
        burnEffect_param.initDegree = 1f;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) =>
        {
            x.PushColorChange(colorMod);
        });
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (pinballGameLogic != null)
        {
            ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) =>
            {
                // Removed by the same name it was pushed under, so only this modifier's tint is
                // taken off.
                x.RemoveColorChange(colorMod.name);
            });
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        // CanHandleEvent checks for an IEffectable handler before GetComponent is used.
        if (target.HasLayer(hitLayer.value) && ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            EffectableObject effectableObject = target.GetComponent<EffectableObject>();
            BattleEffect effect = effectableObject.GetEffect(BattleEffectName.burn);
            // The level-based settings below are applied only to a newly created burn; a target
            // that is already burning just gains a stack and keeps its earlier settings.
            if (effect == null)
            {
                BattleEffectBurn burnEffect = (BattleEffectBurn)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffect_param, owner);
                if (burnEffect != null)
                {
                    burnEffect.fireDamageIntervalMod = burnEffect_damageIntervalMod;
                    burnEffect.fireDamageMultiplierMod = BurnEffectDamageMod;
                    burnEffect.passFireEnergy = burnEffect_passFireEnergy;

                    // A max of 1 leaves the pool's own stacking setting unchanged.
                    if (burnEffect_maxStackLevel > 1)
                    {
                        burnEffect.IsStackable = true;
                        burnEffect.MaxStackLevel = burnEffect_maxStackLevel;
                    }

                    if(doOverrideBurnEffectFx && override_fx_burn_prefab!=null)
                    {
                        burnEffect.override_fx_burn_prefab = this.override_fx_burn_prefab;
                    }

                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                    {
                        x.Add(burnEffect, false);
                    });
                }
            }
            else
            {
                effect.AddStack(1);
            }
        }
    }
    #endregion
}

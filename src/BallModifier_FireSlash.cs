/*
 * On a direct-shot hit against a hit-layer target, adds a pooled burn effect, plays the slash
 * sound and spawns a fire slash effect just ahead of the ball along its horizontal travel
 * direction. The Level setter derives the slash damage multiplier and the burn duration, which are
 * then passed on to each spawned slash. From level 4, normal bounce hit modifiers are ignored. A
 * tint created in Awake is pushed onto the ball when it is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 火球斬
/// 
/// 球體在等級1以上觸碰敵人對其附加【燃燒】效果
/// 而等級2以上在觸碰敵人後有機率直接於附近引火(附加【燃燒】效果)並生成大範圍火炎強襲
/// 而等級4以上不會被通常反射類型的震盪器影響
/// 
/// 灼烧:一段时间内持续受到暗属性魔法伤害，两秒判定一次。
/// </summary>
public class BallModifier_FireSlash : BallModifier
{
    //Battle
    public GameObject fx_fireSlash_prefab;
    public BattleEffect.BasicParam burn_effect_param;
    private EffectableObjectColorMod colorMod;
    public AudioClip audio_slash;

    [Header("Fire Slash")]
    public Color fireBallTintColor = new Color(1, 100f / 255, 0);
    public float fx_fireSlash_positionOffset=1.5f;

    //Best 25%
    public float baseDamageMultiplier = 1.25f;
    //Best 15%
    public float damageMultiplierAdder = 0.15f;
    private float damageMultiplier = 1;

    [Header("Lvl2+ Burn zombies")]
    public bool canBurnZombies = false;

    //Best 1.5 second
    public float burnEffect_baseDuration = 1.5f;
    //Best 1 second
    public float burnEffect_durationAdderPerLevel = 1f;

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
            // With the defaults level 3 gives 1.25 + 2 * 0.15 = 1.55.
            damageMultiplier = (baseDamageMultiplier + ((level - 1) * damageMultiplierAdder));
            // Counted from level 2: with the defaults level 1 gives 1.5 - 1 = 0.5 seconds and
            // level 3 gives 2.5 seconds.
            burn_effect_param.duration = burnEffect_baseDuration + (level - 2) * burnEffect_durationAdderPerLevel;

            if (level >= 4)
            {
                ignoreNormalBounceBallHitModifier = true;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (pinballGameLogic != null)
        {
            // Unity runs Awake before OnEnable, so colorMod has already been created when it is
            // pushed here.
            ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) =>
            {
                x.PushColorChange(colorMod);
            });
        }
    }

    protected override void Awake()
    {
        base.Awake();
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 15);
        colorMod = new EffectableObjectColorMod("ballModIgnite", true, Color.white, true, fireBallTintColor);
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        if (target.HasLayer(hitLayer.value) && pinballGameLogic.IsDirectShoot == true)
        {
            // A new burn is taken from the pool on every qualifying hit, whether or not the target
            // is already burning.
            BattleEffect burnEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burn_effect_param, owner);

            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
            {
                x.Add(burnEffect, false);
            });

            //火焰灼烧--大音效
            Vector3 hitPosition = target.transform.position;
            playAudio(audio_slash);
            SpawnFireSlash(hitPosition);
        }
    }
    #endregion

    private void SpawnFireSlash(Vector3 position)
    {
        if (this.fx_fireSlash_prefab != null)
        {
            var finalPosition = position;
            // LastestPastFrame is used as the ball's earlier position, so this vector points along
            // its recent travel; the vertical part is removed so the slash stays level.
            Vector3 forwardDirection = finalPosition - this.pinballPhysicLogic.LastestPastFrame;
            forwardDirection.y = 0;
            forwardDirection.Normalize();

            // Moves the slash 1.5 units ahead of the hit point by default, then takes its height
            // from the prefab.
            finalPosition += (forwardDirection * fx_fireSlash_positionOffset);
            finalPosition.y = fx_fireSlash_prefab.transform.position.y;

            var go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_fireSlash_prefab, finalPosition, Quaternion.LookRotation(forwardDirection, Vector3.up));
            var fireSlash = go.GetComponent<FireSlash>();
            // Level is set before Init so the slash has its level when it is initialised.
            fireSlash.Level = level;
            fireSlash.Init(owner, forwardDirection, damageMultiplier,canBurnZombies,burn_effect_param);
        }
    }
}

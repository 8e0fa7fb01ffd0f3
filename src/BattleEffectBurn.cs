/*
 * Runs a stackable fire damage-over-time effect on a target object. The constructor fixes the fire
 * element and damage parameters and loads the shared burn and halo prefabs. Start finds the
 * target's character, either ignites at once or, for a spread fire, waits a short delay, and works
 * out one tick of damage ahead of time. Update then lowers the fire strength, rescales particles
 * and tint every few seconds, and sends the stored damage each interval until the strength drops
 * below zero and Die runs. AddStack raises damage and particle size, and Die puts tint, particles
 * and tunable fields back to their defaults.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

public class BattleEffectBurn : BattleEffect
{
    // 元素伤害因数
    const float fireDamageMultiplier = 0.5f;
    // 著火效果间隔时间
    public float fireDamageIntervalMod = 0f;
    /// <summary>
    /// Added to the 0.5 base in FireDamageMultiplier, and set back to 0 in Die.
    /// </summary>
    public float fireDamageMultiplierMod = 0f;
    /// <summary>
    /// Delay before a spread (infected) fire ignites; StartBurn also uses it as the upward offset
    /// of the spawned particle object.
    /// </summary>
    const float fireInfectedTime = 0.2f;

    public const string kw_crit = "effect_burn_crit";
    const float fireDamageIntervalTime = 1.2f;
    static string particle_fireParticle_path 
        = GlobalGameAssetManager.GetResourcePath(
            "ParticleZombieOnFire",
            PrefabsGenre.Particles);
    //ps定义
    public GameObject override_fx_burn_prefab;
    /// <summary>
    /// A per-instance override prefab wins over the shared one; Die clears the override, so the
    /// next Start uses the shared prefab again.
    /// </summary>
    GameObject current_fx_burn_prefab
    {
        get
        {
            return override_fx_burn_prefab ?? fx_burn_prefab;
        }
    }
    /// <summary>
    /// Shared by every burn effect and loaded once by whichever constructor first finds it null;
    /// ClearReference nulls both prefabs, so the next constructor loads them again.
    /// </summary>
    static GameObject fx_burn_prefab;
    static GameObject halo_prefab;
    GameObject fx_burn_instance;
    ScaleParticles fx_burn_particleScale;
    static string particle_fireHalo_path
        = GlobalGameAssetManager.GetResourcePath("FireHalo", PrefabsGenre.Prop);
    /// <summary>
    /// Each ignition in StartBurn uses up one unit of this to spawn a fire halo that points back at
    /// this effect; Die sets it back to 0.
    /// </summary>
    public int passFireEnergy = 0;
    GameObject halo_instance;
    /// <summary>
    /// 火焰特效最低阈值
    /// </summary>
    const float fireFXDegreeMin = 0.5f;
    /// <summary>
    /// 火焰特效刷新时间
    /// </summary>
    const float fireFXRefreshTime = 3f;
    float fireFXDegree;
    float fireFXRefreshTimer = 0f;
    /// <summary>
    /// Fire strength in the range 0 to 1; it sets the particle size and tint, and it falls each
    /// frame until it goes negative and the effect dies.
    /// </summary>
    float fireDegree = 1f;
    //火焰熄灭速度计算系数
    float fireSizeDecreaseSpeed = 0.2f;
    // 火焰传播时状态判定
    bool isOnFire = false;
    float fireInfectedTimer = 0f;

    float fireDamageIntervalTimer = 0f;

    Color TintCurColor = Color.black;
    Color TintMaxColor = new Color(1, 0.392156863f, 0);
    Color initFireFxColor;

    Character targetCharacter;
    DamageCalculator.Param dotDamageParam;
    CalculatedDamageData dotDamage;
    /// <summary>
    /// Lowest damage per tick: Start raises the calculated damage to at least this, and Die
    /// restores baseDotDamage to it.
    /// </summary>
    int defaultDotDamage = 3;
    int baseDotDamage = 3;

    EffectableObjectColorMod colorMod;

    public bool appendBlindEffect = false;

    public BattleEffect.BasicParam blindParam;
    public const int baseMaxStackLevel = 10;
    public const float passedFireMultiplier = 0.75f;

    //copy param;configure param
    public BattleEffectBurn(Character _sender)
    {
        attribute.name = BattleEffectName.burn;
        attribute.element = ElementType.Fire;
        this.requireActivatedTarget = false;
        sender = _sender;

        this.genes = BattleEffectGenre.dot;

        dotDamageParam = DamageCalculator.Param.Elemental;
        dotDamageParam.considerElementRelation = true;
        dotDamageParam.element = ElementType.Fire;
        dotDamageParam.ignoreDefense = true;

        colorMod = new EffectableObjectColorMod(
            "be_b_color",
            false,
            Color.white,
            true,
            TintMaxColor);

        isStackable = true;
        maxStackLevel = baseMaxStackLevel;

        if (fx_burn_prefab == null)
        {
            fx_burn_prefab = Resources.Load<GameObject>(
                particle_fireParticle_path);
        }
        if (halo_prefab == null)
        {
            halo_prefab = Resources.Load<GameObject>(
                particle_fireHalo_path);
        }
    }

    public void SetDamageRange(int minDamage, int maxDamage)
    {
        dotDamageParam.damageRange = new Vector2(minDamage, maxDamage);
    }

    /// <summary>
    /// Example: with fireDamageMultiplierMod at 0.25 this returns 0.5 + 0.25 = 0.75; Start copies
    /// it into the damage parameters.
    /// </summary>
    public float FireDamageMultiplier
    {
        get
        {
            return fireDamageMultiplier + fireDamageMultiplierMod;
        }
    }
    /// <summary>
    /// Seconds between damage ticks; with fireDamageIntervalMod at -0.2 the interval is 1.2 - 0.2 =
    /// 1.0 s.
    /// </summary>
    public float FireDamageInterval
    {
        get
        {
            return fireDamageIntervalTime + fireDamageIntervalMod;
        }
    }

    public GameObject Target
    {
        get
        {
            return target;
        }
    }
    public float FireDegree
    {
        get
        {
            return fireDegree;
        }
    }

    /// <summary>
    /// Clears only the static prefab caches, not the spawned instances of this effect.
    /// </summary>
    public override void ClearReference()
    {
        fx_burn_prefab = null;
        halo_prefab = null;
    }

    /// <summary>
    /// Steps run in order: find the target character, ignite now or start the infection delay, set
    /// the crit parameters, then work out the damage for each tick. targetCharacter stays null for
    /// targets outside the enemy layer, and that null is passed on to the damage calculation.
    /// </summary>
    public override void Start(GameObject _target)
    {
        //Init Values
        base.Start(_target);
       
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            var hasDescendantCharacter = target.GetComponent<IAttributeContainerReference<Character>>();
            if (hasDescendantCharacter != null)
            {
                targetCharacter = hasDescendantCharacter.GetClassInstance();
            }
        }

        if (!param.isInfected)
        {
            // A direct hit ignites at once; a spread fire only sets the countdown that Update
            // uses.
            StartBurn(param.initDegree);
        }
        else
        {
            //延时点燃
            fireInfectedTimer = fireInfectedTime;
        }
        // Every Start begins at one stack; AddStack raises it later.
        stackLevel = 1;

        //判断燃烧是否能暴击
        if (Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_crit)
            && sender != null)
        {
            // Burn ticks can crit only when the keyword is active and a sender exists; otherwise
            // both crit multipliers are zeroed.
            dotDamageParam.critChanceMultiplier = 0.5f;
            dotDamageParam.critDamageMultiplier = 1f;
        }
        else
        {
            dotDamageParam.critChanceMultiplier = 0f;
            dotDamageParam.critDamageMultiplier = 0f;
        }
        // Set after the crit fields and before Calculate, so the stored damage uses the current
        // multiplier mod.
        dotDamageParam.elementMultiplier = FireDamageMultiplier;
        if (sender != null)
        {
            // The damage is worked out once here with a scale of 1; Update resends this same value
            // each tick, and only AddStack changes it.
            dotDamage = DamageCalculator.Calculate(
                sender,
                targetCharacter,
                1f,
                sender.MyGameObject,
                dotDamageParam);
        }
        else
        {
            // With no sender there is no attacker to calculate from, so a fixed unit damage is
            // used, and the floor below then lifts it to defaultDotDamage.
            dotDamage = CalculatedDamageData.One;
        }

        dotDamage.damage = Mathf.Max(dotDamage.damage, defaultDotDamage);

        // Saved as the unscaled value that AddStack multiplies per stack, so stacking doesn't
        // compound on already scaled damage.
        baseDotDamage = dotDamage.damage;

        // An optional blind effect with the same duration is taken from the effect pool and added
        // to the target; Die clears the flag afterwards.
        if (appendBlindEffect)
        {
            blindParam.duration = param.duration;
            var blindEffect = Singleton<BattleEffectPool>.Instance.Get(
                BattleEffectName.blind,
                blindParam,
                sender);
            if (blindEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(
                target,
                null,
                (x, y) =>
                {
                    x.Add(blindEffect, false);
                });
            }
        }
    }
    /// <summary>
    /// Each frame: count down a pending spread ignition, then, while burning, decay the strength,
    /// refresh visuals on a timer, keep the effects on the target's position and apply damage on
    /// the interval timer.
    /// </summary>
    public override void Update()
    {
        if (!isActive)
        {
            return;
        }
        base.Update();
        //迅速点燃
        if (param.isInfected)
        {
            // The ignition fires on the frame after the timer goes below zero; then the flag is
            // cleared so it runs only once.
            if (fireInfectedTimer > 0f)
            {
                fireInfectedTimer -= Time.deltaTime;
            }
            else if (fireInfectedTimer < 0f)
            {
                StartBurn(param.initDegree);
                fireInfectedTimer = 0f;
                param.isInfected = false;
            }
        }

        //正常燃烧
        if (isOnFire)
        {
            //火焰刷新
            if (fireDegree > 0)
            {
                //如果被有油污则火焰不熄灭
                if (!target_Effectable.ContainsEffect(BattleEffectName.oil))
                {
                    // Linear decay: with fireSizeDecreaseSpeed 0.24, strength goes from 1 to about
                    // 0.76 after one second. An oil effect on the target stops this decay, so the
                    // fire keeps burning.
                    fireDegree -= fireSizeDecreaseSpeed * Time.deltaTime;
                }
                //fireFXCheckTimer beCover checkModule->减少无用运算
                if (fireFXRefreshTimer < 0)
                {
                    // Particle scale and tint are refreshed only every 3 seconds, not every frame.
                    fireFXRefreshTimer = fireFXRefreshTime;
                    if (fx_burn_instance != null
                      && fx_burn_instance.activeInHierarchy)
                    {
                        // Example: strength 1, scale y 1, stack 1 of 10 gives 1 * 1 * 2 / 11 ≈
                        // 0.18, which the next line raises to the 0.5 minimum.
                        fireFXDegree = fireDegree * target.transform.localScale.y * (stackLevel + 1) / (maxStackLevel + 1);
                        fireFXDegree = Mathf.Max(fireFXDegree, fireFXDegreeMin);
                        fx_burn_particleScale.particleSize = fireFXDegree;
                        fx_burn_particleScale.UpdateScale();
                    }
                    // The tint uses the latest particle degree, so it grows with stacks and target
                    // size as well as with strength.
                    TintCurColor = TintMaxColor * fireFXDegree;
                    if (target_Effectable != null) 
                    {
                        colorMod.additive = TintCurColor;
                        target_ChangeColorMod.PushColorChange(colorMod);
                    }
                }
                else if (fireFXRefreshTimer > 0f)
                {
                    fireFXRefreshTimer -= Time.deltaTime;
                }
                //火焰特效位置校正
                if (fx_burn_instance != null)
                {
                    // The particle and halo objects are separate pooled objects, so they are moved
                    // onto the target each frame.
                    fx_burn_instance.transform.position = target.transform.position;
                }
                if (halo_instance != null)
                {
                    halo_instance.transform.position = target.transform.position;
                }
            }
            else if (fireDegree < 0)
            {
                // Strength only drops below zero in the decay branch above, so death comes on the
                // frame after that.
                fireDegree = 0f;
                this.Die();
            }
            //燃烧Interval判定
            if (fireDamageIntervalTimer < 0)
            {
                // Sends the same precomputed dotDamage on every tick, then restarts the interval
                // countdown.
                ExecuteEvents.Execute<IOnAppyDamage>(
                target,
                null,
                (x, y) =>
                {
                    x.OnApplyDamage(dotDamage, true);
                });
                fireDamageIntervalTimer = FireDamageInterval;
            }
            else if (fireDamageIntervalTimer > 0f)
            {
                fireDamageIntervalTimer -= Time.deltaTime;
            }
        }
    }
    /// <summary>
    /// Ignored when already inactive. Otherwise it sets the per-use fields (fire energy, stack
    /// limit, mods, damage range, override prefab, blind flag) back to their defaults, takes off
    /// the tint, returns the particle and halo objects to the battle pool and stops the fire
    /// animation before base.Die.
    /// </summary>
    public override void Die()
    {
        if (!isActive)
        {
            return;
        }

        passFireEnergy = 0;

        isStackable = true;
        maxStackLevel = baseMaxStackLevel;

        fireDamageMultiplierMod = 0f;
        fireDamageIntervalMod = 0f;

        dotDamageParam.damageRange = Vector2.zero;
        baseDotDamage = defaultDotDamage;

        if (target_Effectable != null)
        {
            // The tint is removed by the color mod's name, the same name it was pushed under.
            target_ChangeColorMod.RemoveColorChange(
                colorMod.name);
            target.GetComponent<EffectableObject>().IgnoreToZombieEffect
                = false;
        }
        if (param.isInfected)
        {
            param.isInfected = false;
            fireInfectedTimer = 0f;
        }
        if (isOnFire)
        {
            // Clearing isOnFire first means a later StartBurn on this object spawns fresh
            // particles.
            isOnFire = false;
            //火焰ps->heap
            if (fx_burn_instance != null)
            {                
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_burn_instance);
                fx_burn_instance = null;
            }
            if (halo_instance != null)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(halo_instance);
                halo_instance = null;
            }
            fireDegree = 0;
            //火焰伤害重置
            fireDamageIntervalTimer = 0f;
            //火焰特效刷新
            fireFXRefreshTimer = 0f;
            if (ExecuteEvents.CanHandleEvent<CharacterAnim>(target))
            {
                var anim = target.GetComponent<ZombieAnimLogic>();
                if (anim != null)
                {
                    anim.OnAnimUnfire();
                }
            }

            // Putting the fire out also removes every BattleEffectLost on the target.
            ExecuteEvents.Execute<IEffectable>(
                target, 
                null, 
                (x, y) => 
                {
                    x.KillAll(be => be is BattleEffectLost); 
                });
        }

        override_fx_burn_prefab = null;

        appendBlindEffect = false;

        base.Die();
    }

    /// <summary>
    /// Lights the fire once; calls made while already burning change nothing. It works out the
    /// decay speed from the duration, spawns and sizes the particles, spends fire energy on a halo,
    /// starts the fire animation and tint, and arms the damage and refresh timers.
    /// </summary>
    void StartBurn(float fDegree)
    {
        if (!isActive)
        {
            Die();
            return;
        }

        if (fDegree <= 0 || fDegree > 1)
        {
            // A strength of zero or less, or above 1, is treated as full strength 1.
            fDegree = 1;
        }
        if (!isOnFire)
        {
            isOnFire = true;
            float duration;
            if (Duration > 0)
            {
                // With no positive duration the fire lasts about 4 seconds.
                duration = Duration;
            }
            else
            {
                duration = 4;
            }
            fireDegree = fDegree;
            // Example: strength 1 and duration 4 give 1 / 4 - 0.01 = 0.24 per second, so the
            // strength reaches zero after about 4.17 s, a bit past the duration.
            fireSizeDecreaseSpeed = fireDegree / duration - 0.01f;
            fx_burn_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                current_fx_burn_prefab, target.transform.position + Vector3.up * fireInfectedTime);
            fx_burn_particleScale = fx_burn_instance.GetComponent<ScaleParticles>();
            // Unlike the refresh in Update, this first size leaves out fireDegree, so it depends
            // only on target scale and stacks.
            fireFXDegree = target.transform.localScale.y * (stackLevel + 1) / (maxStackLevel + 1);
            fx_burn_particleScale.particleSize = Mathf.Max(fireFXDegreeMin, fireFXDegree);
            fx_burn_particleScale.UpdateScale(true);
            //通殃判定
            if (passFireEnergy > 0)
            {
                passFireEnergy--;
                halo_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
               halo_prefab, target.transform.position);
                var logic = halo_instance.GetComponent<FireHaloLogic>();
                logic.SetSource(this);
            }
            if (ExecuteEvents.CanHandleEvent<CharacterAnim>(target))
            {
                var anim = target.GetComponent<ZombieAnimLogic>();
                if (anim != null)
                {
                    anim.OnAnimFire();
                }
            }

            // The first damage tick comes one full interval after ignition, not at once.
            fireDamageIntervalTimer = FireDamageInterval;

            fireFXRefreshTimer = fireFXRefreshTime;
            if (target_Effectable != null)
            {
                TintCurColor = TintMaxColor * fireDegree;
                colorMod.additive = TintCurColor;
                target_ChangeColorMod.PushColorChange(colorMod);
            }
        }
    }

    /// <summary>
    /// Ignored when not stackable or inactive. Any accepted call puts strength back to full, even
    /// at the stack cap; only below the cap does it raise the stack and damage.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        if (!isStackable || !isActive)
        {
            return;
        }

        //fireDegree refresh
        fireDegree = 1f;

        if (stackLevel < MaxStackLevel)
        {
            stackLevel += level;
            stackLevel = Mathf.Min(stackLevel, MaxStackLevel);

            // Each stack past the first adds 30% of base damage: base 3 at stack 4 gives (int)(3 *
            // 1.9) = 5.
            dotDamage.damage = (int)(baseDotDamage * (1 + (stackLevel - 1) * 0.3f));

            if (fx_burn_particleScale != null)
            {
                // Here the size is stackLevel / maxStackLevel with no 0.5 minimum; at stack 5 of
                // 10 with scale 1 it is 0.5.
                fireFXDegree = fireDegree * target.transform.localScale.y * stackLevel / maxStackLevel;
                fx_burn_particleScale.particleSize = fireFXDegree;
                fx_burn_particleScale.UpdateScale(true);
            }
        }
    }
}

/*
 * Freezes a character for a set time. Start stops its animator, faints it, tints it, takes off its
 * equipment, can lower its defense and plays a start ice burst. Update counts the freeze down and,
 * after one second, swaps the burst for a lingering ice particle that follows the target. Die
 * reverses each of those changes and plays a shatter particle. The particle prefabs are static and
 * shared by every instance: the constructor loads them when needed and ClearReference drops them.
 * AddStack refreshes the remaining time instead of counting stacks, and OnBallHit deals the stored
 * bonus damage while the append flag is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectFrozen : BattleEffect
{
    /// <summary>
    /// Keyword looked up in the shared KeywordPool. When it is true, Start adds defMod (-5 defense,
    /// additive) to the target and Die takes it off again.
    /// </summary>
    public const string kw_reduceDef = "effect_frozen_reduceDef";
    private static string fx_frozenParticleIceStart_path = GlobalGameAssetManager.GetResourcePath("ZombieFroze_start", PrefabsGenre.Particles);
    private static string fx_frozenParticleIceKeep_path = GlobalGameAssetManager.GetResourcePath("ZombieFrozen_keep_2", PrefabsGenre.Particles);
    private static string fx_unfrozenParticle_path = GlobalGameAssetManager.GetResourcePath("ZombieFroze_explode", PrefabsGenre.Particles);

    /// <summary>
    /// Start fills this in from the target's character holder and Die clears it, so each Start
    /// looks the character up again.
    /// </summary>
    private Character targetCharacter;
    /// <summary>
    /// Shared by all instances. The constructor loads each prefab only when it is null, so after
    /// ClearReference the next effect built reloads them.
    /// </summary>
    private static GameObject fx_frozenParticleIceStart_prefab;
    private static GameObject fx_frozenParticleIceKeep_prefab;
    private static GameObject fx_unfrozenParticle_prefab;
    private GameObject frozenParticleIceStartInstance;
    private GameObject frozenParticleIceKeepInstance;
    /// <summary>
    /// Starting value only. Start overwrites it with Duration after clamping the duration to at
    /// least one second.
    /// </summary>
    private float frozenTime = 20f;
    /// <summary>
    /// Seconds the start burst plays before Update replaces it with the looping keep particle.
    /// </summary>
    private float frozenParticleStartTime = 1f;
    private float frozenParticleStartTimer;
    private GameObject unfrozenParticleInstance;
    private AttributeModifier defMod;
    private Color frozenMainColor = new Color(0.6784314f, 0.6784314f, 0.6784314f);
    private Color frozenAdditiveColor = new Color(0.1686275f, 0.3294118f, 0.6078432f);
    EffectableObjectColorMod colorMod;
    public bool doAppendElementDamageOnHit;
    /// <summary>
    /// Fraction of the sender's attack power that Start stores as on-hit damage, truncated to int:
    /// an attack of 30 gives 30 * 0.75 = 22.5, which is stored as 22.
    /// </summary>
    public float onHit_damageMultiplier = 0.75f;
    private CalculatedDamageData onHit_damageData;
    private AttributeModifier animSpeedMod;

    public BattleEffectFrozen(Character _sender)
    {
        attribute.name = BattleEffectName.frozen;
        attribute.element = ElementType.Water;
        durationFade = true;
        sender = _sender;
        genes = BattleEffectGenre.faint;
        // Start pushes this color mod and Die removes it by its name, so both refer to the same
        // entry on the target.
        colorMod = new EffectableObjectColorMod("BattleEffectFrozen", true, frozenMainColor, true, frozenAdditiveColor);
        defMod = new AttributeModifier(-5f, AttributeModifierAlgorithmType.Addition);
        isStackable = true;
        dieOnTargetDeath = false;
        if (fx_frozenParticleIceKeep_prefab == null)
            fx_frozenParticleIceKeep_prefab = Resources.Load<GameObject>(fx_frozenParticleIceKeep_path);
        if (fx_frozenParticleIceStart_prefab == null)
            fx_frozenParticleIceStart_prefab = Resources.Load<GameObject>(fx_frozenParticleIceStart_path);
        if (fx_unfrozenParticle_prefab == null)
            fx_unfrozenParticle_prefab = Resources.Load<GameObject>(fx_unfrozenParticle_path);

        // Equal-type modifier with value 0. Start adds it to the animator speed and Die removes
        // it.
        animSpeedMod = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
    }

    public GameObject Target
    {
        get
        {
            return target;
        }
    }

    public override void ClearReference()
    {
        // Clearing these statics affects every instance. The next constructor call reloads them.
        fx_frozenParticleIceKeep_prefab = null;
        fx_frozenParticleIceStart_prefab = null;
        fx_unfrozenParticle_prefab = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);
        // Durations at or below one second become exactly one, so the timer and the faint both
        // last at least a second.
        if (param.duration <= 1f)
            param.duration = 1f;
        frozenTime = Duration;
        timer = frozenTime;
        // The burst is spawned from the pool at the target's position with no parent, so it does
        // not move with the target. Update repositions only the keep particle.
        frozenParticleIceStartInstance = BattleController.Instance.gameObjectPool.Spawn(fx_frozenParticleIceStart_prefab, target.transform.position, null);
        frozenParticleIceStartInstance.GetComponent<ParticleSystem>().Play();
        frozenParticleStartTimer = frozenParticleStartTime;
        // The faint length sent here matches the effect timer. AddStack sends it again when it
        // refreshes the freeze.
        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(this.Duration));
        ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimFaint(FaintAnimWay.frozen));
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) => x.ToggleCollider(true));

        Animator targetAnimator = target.GetComponentInChildren<Animator>();

        if (targetAnimator != null)
        {
            // The animator is switched off to hold the pose, and the speed modifier is registered
            // as well. Die undoes both.
            targetAnimator.enabled = false;
            ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.AddAnimatorSpeedModifier(animSpeedMod));
        }
        
        if(target_Effectable != null)
        {
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        // Defense drops only while the keyword is on and a Character can be found on the target.
        // An already set targetCharacter is reused without a new lookup.
        if (target != null && Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_reduceDef))
        {
            if (targetCharacter == null)
            {
                IAttributeContainerReference<Character> characterHolder = target.GetComponent<IAttributeContainerReference<Character>>();
                if (characterHolder != null)
                    targetCharacter = characterHolder.GetClassInstance();
            }
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(ZombieAttributeType.Defense).AddModifier(defMod);
            }
        }

        // Reset first so that, with no sender, the on-hit damage stays 0 and OnBallHit does
        // nothing.
        onHit_damageData.damage = 0;
        if (sender != null)
        {
            onHit_damageData.damage = (int)(sender.GetAttribute(ZombieAttributeType.AttackPower).CurrentValue * onHit_damageMultiplier);
        }
        // Equipment comes off for the freeze. Die puts it back only if the target is still alive.
        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
    }

    public override void OnBallHit(Collider ball, Vector3 position)
    {
        // Needs both the append flag, which Die clears, and a positive damage computed in Start.
        if (doAppendElementDamageOnHit)
        {
            if (onHit_damageData.damage > 0)
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(onHit_damageData, true));
        }
    }

    public override void Update()
    {
        if(!isActive)
        {
            return;
        }
        // Counts down while positive. Once a frame takes it below zero, the next Update clamps it
        // to zero and ends the effect.
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0f)
        {
            timer = 0f;
            Die();
        }

        // Same countdown for the start burst. When it goes below zero, the keep particle spawns
        // once and the burst goes back to the pool, and resetting to zero keeps this branch from
        // firing again.
        if (frozenParticleStartTimer > 0f)
        {
            frozenParticleStartTimer -= Time.deltaTime;
        }
        else if (frozenParticleStartTimer < 0f)
        {
            frozenParticleStartTimer = 0f;
            frozenParticleIceKeepInstance = BattleController.Instance.gameObjectPool.Spawn(fx_frozenParticleIceKeep_prefab, target.transform.position, null);

            if (frozenParticleIceStartInstance)
            {
                BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceStartInstance);
                frozenParticleIceStartInstance = null;
            }
        }

        if (frozenParticleIceKeepInstance != null && target != null)
            frozenParticleIceKeepInstance.transform.position = target.transform.position;
    }

    public override void Die()
    {
        // Zeroing this timer stops Update from spawning the keep particle once the effect has
        // ended.
        frozenParticleStartTimer = 0f;
        if (target != null)
        {
            unfrozenParticleInstance = BattleController.Instance.gameObjectPool.Spawn(fx_unfrozenParticle_prefab, target.transform.position, null);
            ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimUnfaint());
            ExecuteEvents.Execute<ZombieLogic>(target, null, (x, y) => x.canAffectPhysicalEffect = true);
            Animator targetAnimator = target.GetComponentInChildren<Animator>();
            if (targetAnimator != null)
            {
                ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.RemoveAnimatorSpeedModifier(animSpeedMod));
                targetAnimator.enabled = true;
            }
            // Equipment is restored only when the target's IHealth reports it alive. The target
            // must carry an IHealth component here.
            if (!target.GetComponent<IHealth>().IsDead)
                ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.EquipAll());
        }
        // Both particle instances go back to the pool. This covers a Die that comes before the
        // one-second swap.
        if (frozenParticleIceStartInstance)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceStartInstance);
            frozenParticleIceStartInstance = null;
        }
        if (frozenParticleIceKeepInstance)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceKeepInstance);
            frozenParticleIceKeepInstance = null;
        }
        if (target_Effectable != null)
        {
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }
        if(targetCharacter != null && Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_reduceDef))
        {
            targetCharacter.GetAttribute(ZombieAttributeType.Defense).RemoveModifier(defMod);
        }
        // Cleared so that the next Start looks the character up afresh.
        targetCharacter = null;
        doAppendElementDamageOnHit = false;
        base.Die();
    }

    /// <summary>
    /// Refreshes the freeze instead of adding to it. While time remains, the timer returns to the
    /// full Duration and the faint is entered again for that length. An expired timer is left
    /// alone.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        if (!isStackable)
            return;
        if (timer > 0f)
        {
            timer = Duration;
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(this.Duration));
        }
    }
}

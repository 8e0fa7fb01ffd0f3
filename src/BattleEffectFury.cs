/*
 * Puts a character into fury for a long fixed duration, with different results for heroes and
 * zombies. For a hero, Start multiplies attack and magic power by modifiers scaled by the initial
 * degree, and AddStack raises them per stack. For a zombie, Start changes speed, attack speed,
 * defense and, for long-range attackers, attack range. It then purges purgeable effects sent by
 * non-zombies, makes the zombie immune to effects, ends any faint and makes it ignore flipper
 * hits. Update counts down and moves the particle with the target, and Die takes the modifiers off
 * and restores the zombie's state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectFury : BattleEffect {
    private static string fx_fury_prefab_path = "Prefabs/Particles/Particle_ZombieFury";

    private static GameObject fx_fury_prefab;
    private GameObject fx_fury_instance;

    /// <summary>
    /// Base hero multipliers. Start scales them by the initial degree, and AddStack also scales
    /// them by the stack count.
    /// </summary>
    public float furyAttackMultiplier = 1.25f;
    public float furyMagicMultiplier = 1.25f;
    /// <summary>
    /// Added for each stack above the first: at stackLevel 3 with initial degree 1, attack becomes
    /// (1.25 + 0.05 * 2) * 1 = 1.35.
    /// </summary>
    public float furyAttackIncrementPerStack = 0.05f;
    public float furyMagicIncrementPerStack = 0.05f;
    private AttributeModifier atkMod;
    private AttributeModifier magicMod;
    //Zombie attribute
    private float furySpeedMultiplier = 3f;
    private float furyAttackSpeedMultiplier = 2f;
    /// <summary>
    /// Applied only when the zombie's current attack range is above 5.
    /// </summary>
    private float furyAttackRangeMultiplier = 0.7f;
    private float furyDefenseModValue = -10f;
    private AttributeModifier speedMod;
    private AttributeModifier attackSpeedMod;
    private AttributeModifier attackRangeMod;
    private AttributeModifier defenseMod;

    /// <summary>
    /// Start finds this through the target's character holder. When the target has none it stays
    /// null, and then neither Start nor Die changes any attribute.
    /// </summary>
    private Character targetCharacter;

    EffectableObjectColorMod furyColorMod;

    private BattleInfo battleInfo;


    public BattleEffectFury(Character _sender) {
        attribute.name = BattleEffectName.fury;
        sender = _sender;
        atkMod = new AttributeModifier(furyAttackMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        magicMod = new AttributeModifier(furyMagicMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        // Equal type, so the zombie's speed is set to 3 instead of being scaled.
        speedMod = new AttributeModifier(furySpeedMultiplier, AttributeModifierAlgorithmType.Equal);
        attackSpeedMod = new AttributeModifier(furyAttackSpeedMultiplier, AttributeModifierAlgorithmType.Addition);
        attackRangeMod = new AttributeModifier(furyAttackRangeMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
        defenseMod = new AttributeModifier(furyDefenseModValue, AttributeModifierAlgorithmType.Addition);
       
        furyColorMod.changeMain = true;
        furyColorMod.main = Color.red;
        param.duration = 600f;
        if (fx_fury_prefab == null)
            fx_fury_prefab = Resources.Load<GameObject>(fx_fury_prefab_path);

        // Built once per effect. Start queues it on the target's InfoQueue when the target has
        // one.
        battleInfo = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.zombieFury, Color.red, 66f);
    }

    public GameObject Target {
        get {
            return target;
        }
    }

    public override void ClearReference() {
        fx_fury_prefab = null;
    }

    public override void Start(GameObject _target) {
        base.Start(_target);
        timer = Duration;
        IAttributeContainerReference<Character> characterHolder = target.GetComponent<IAttributeContainerReference<Character>>();
        if (characterHolder != null)
            targetCharacter = characterHolder.GetClassInstance();

        // The degree has a floor of 1, so a degree of 0.5 still gives 1.25, while a degree of 2
        // gives 2.5.
        float initDegree = param.initDegree <= 1f ? 1f : param.initDegree;

        atkMod.value = furyAttackMultiplier * initDegree;
        magicMod.value = furyMagicMultiplier * initDegree;

        // Zombie modifier values are reset from their base fields on every Start.
        speedMod.value = furySpeedMultiplier;
        attackSpeedMod.value = furyAttackSpeedMultiplier;
        attackRangeMod.value = furyAttackRangeMultiplier;
        CustomAttribute targetAttribute;
        if (targetCharacter != null) {
            if (targetCharacter is Hero) {
                targetCharacter.GetAttribute(HeroAttributeType.AttackPower).AddModifier(atkMod);
                targetCharacter.GetAttribute(HeroAttributeType.MagicPower).AddModifier(magicMod);
            }
            else if (targetCharacter is Zombie) {
                targetCharacter.GetAttribute(ZombieAttributeType.Speed).AddModifier(speedMod);
                targetCharacter.GetAttribute(ZombieAttributeType.AttackSpeed).AddModifier(attackSpeedMod);
                targetCharacter.GetAttribute(ZombieAttributeType.Defense).AddModifier(defenseMod);
                targetAttribute = targetCharacter.GetAttribute(ZombieAttributeType.AttackRange);
                // Range is cut only for zombies whose current range is above 5, so short-range
                // attackers keep theirs: a range of 8 gets the modifier, and a range of 4 does
                // not.
                if (targetAttribute.CurrentValue > 5f) {
                    targetAttribute.AddModifier(attackRangeMod);
                }

                // Purges before immunity is switched on. It kills every other purgeable effect
                // whose sender is not a zombie, and leaves zombie-sent effects and this fury in
                // place.
                target_Effectable.KillAll(effect => !effect.Sender.IsZombie && effect != this && effect.canBePurged);
                ExecuteEvents.Execute<IEffectImmune>(target, null, (x, y) => x.ImmuneToAllEffects = true);
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.ExitFaint());
                // Sets the zombie's hit degree to super for the fury.
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.MyHitDegree = HitDegree.super);
                ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
                ExecuteEvents.Execute<IFlipperHittable>(target, null, (x, y) => x.ToggleIgnoreFlipperHit(true));
            }
        }

        // The particle spawns only when its prefab loaded. Update and Die both check the instance
        // for null.
        if (fx_fury_prefab != null) {
            fx_fury_instance = BattleController.Instance.gameObjectPool.Spawn(fx_fury_prefab, target.transform.position);
        }
        InfoQueue infoQueue = target.GetComponent<InfoQueue>();
        if (infoQueue != null) {
            infoQueue.Enqueue(battleInfo);
        }
    }

    public override void Update() {
        if(!isActive)
        {
            return;
        }
        // Counts down while positive. Once a frame takes it below zero, the next Update clamps it
        // and calls Die.
        if (timer > 0f) {
            timer -= Time.deltaTime;
        }
        else if (timer < 0f) {
            timer = 0f;
            Die();
        }

        if (fx_fury_instance != null)
            fx_fury_instance.transform.position = target.transform.position;
    }

    public override void Die() {
        // Die takes off the hero modifiers. For zombies it takes off speed, attack speed, defence
        // and range, removes the listed immunity genres and restores flipper hits and effects.
        if (targetCharacter != null) {
            if (targetCharacter is Hero) {
                targetCharacter.GetAttribute(HeroAttributeType.AttackPower).RemoveModifier(atkMod);
                targetCharacter.GetAttribute(HeroAttributeType.MagicPower).RemoveModifier(magicMod);
            }
            else if (targetCharacter is Zombie) {
                targetCharacter.GetAttribute(ZombieAttributeType.Speed).RemoveModifier(speedMod);
                targetCharacter.GetAttribute(ZombieAttributeType.AttackSpeed).RemoveModifier(attackSpeedMod);
                targetCharacter.GetAttribute(ZombieAttributeType.Defense).RemoveModifier(defenseMod);
                targetCharacter.GetAttribute(ZombieAttributeType.AttackRange).RemoveModifier(attackRangeMod);
                ExecuteEvents.Execute<IEffectImmune>(target, null, (x, y) => x.RemoveImmunedEffectGenere(BattleEffectGenre.faint | BattleEffectGenre.speedMod | BattleEffectGenre.debuff | BattleEffectGenre.blind));
                ExecuteEvents.Execute<IEffectImmune>(target, null, (x, y) => x.ImmuneToAllEffects = false);
                ExecuteEvents.Execute<IFlipperHittable>(target, null, (x, y) => x.ToggleIgnoreFlipperHit(false));
            }
        }
       
        if (fx_fury_instance != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool(fx_fury_instance);
            fx_fury_instance = null;
        }
        base.Die();

        // Runs after base.Die: stacking is switched off and the count goes back to 1.
        isStackable = false;
        stackLevel = 1;
    }

    /// <summary>
    /// Recomputes the hero modifier values from the clamped stack count instead of scaling the old
    /// value, then adds them to attack and magic power. Zombies get no change from stacking.
    /// </summary>
    public override void AddStack(int level = 1) {
        base.AddStack(level);
        stackLevel += level;
        // Clamped between 1 and maxStackLevel, so a large level cannot push the bonus past the
        // cap.
        stackLevel = Mathf.Clamp(stackLevel, 1, this.maxStackLevel);

        float initDegree = param.initDegree <= 1f ? 1f : param.initDegree;

        atkMod.value = (furyAttackMultiplier + furyAttackIncrementPerStack * (stackLevel - 1)) * initDegree;
        magicMod.value = (furyMagicMultiplier + furyMagicIncrementPerStack * (stackLevel - 1)) * initDegree;

        if (targetCharacter != null && targetCharacter is Hero) {
            targetCharacter.GetAttribute(HeroAttributeType.AttackPower).AddModifier(atkMod);
            targetCharacter.GetAttribute(HeroAttributeType.MagicPower).AddModifier(magicMod);
        }
    }
}

/*
 * Slows a target's movement and attacks with a bluish tint for a set time, and can turn into a
 * frozen effect. Start cancels itself if the target is already frozen; otherwise it adds speed and
 * attack-interval multipliers, an optional defence cut and a color mod, and works out the frozen
 * duration. Update counts the timer down to Die. AddStack makes the slow stronger each time and,
 * at the stack cap with the upgrade flag set, adds a frozen effect to the target. Die removes
 * every modifier and tint and sets the per-use fields back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectChill : BattleEffect
{
    //costom tint color

    AttributeModifier speedMod;
    /// <summary>
    /// Default speed multiplier; Start replaces it with initDegree when that is positive, and Die
    /// puts it back.
    /// </summary>
    const float baseChilledSpeedMultipiler = 0.3f;
    AttributeModifier attackIntervalMod;
    const float baseChilledAttackIntervalMultipiler = 1.5f;
    AttributeModifier defMod;
    Character targetCharacter;
    //颜色基调
    Color frozenMainColor = new Color(0.784313738f, 0.784313738f, 0.784313738f);
    Color frozenAdditiveColor = new Color(0.117647059f, 0.235294119f, 0.607843161f);
    float frozenColorDegree
    {
        get
        {
            // Fixed at 1, so the additive tint is always the full frozenAdditiveColor.
            return 1;
        }
    }
    EffectableObjectColorMod colorMod;
    public bool canUpgradeToFreeze = false;
    const float chilledSpeedMultiplierStep = 0.5f;
    public const float frozenEffectDurationMultiplier = 0.2f;
    /// <summary>
    /// Scales chill duration into frozen duration; Die sets it back to the 0.2 default.
    /// </summary>
    public float currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;

    BasicParam frozenParam = new BasicParam();

    public BattleEffectChill(Character _sender)
    {
        attribute.name = BattleEffectName.chill;
        attribute.element = ElementType.Water;
        sender = _sender;

        this.genes = BattleEffectGenre.speedMod;

        speedMod = new AttributeModifier(baseChilledSpeedMultipiler, AttributeModifierAlgorithmType.LinearMultiplication);
        attackIntervalMod = new AttributeModifier(baseChilledAttackIntervalMultipiler, AttributeModifierAlgorithmType.LinearMultiplication);

        colorMod = new EffectableObjectColorMod(
            "BattleEffectChill",
            true,
            frozenMainColor,
            true,
            frozenAdditiveColor);
        // Flat -5 defence, added only while the reduce-defence keyword is active.
        defMod = new AttributeModifier(-5, AttributeModifierAlgorithmType.Addition);

        // Defaults: 10 seconds and a 0.4 speed multiplier, which the caller may overwrite before
        // Start.
        param.duration = 10f;
        param.initDegree = 0.4f;
        currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;

        durationFade = true;
        isStackable = true;
    }

    public GameObject Target
    {
        get
        {
            return target;
        }
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);
        // A target that is already frozen doesn't get chilled; the effect ends at once.
        if (target_Effectable.ContainsEffect(BattleEffectName.frozen))
        {
            Die();
            return;
        }
        // A non-positive duration logs an error and returns before any modifier or tint is added.
        if (param.duration <= 0f)
        {
            Debug.LogError("fTime <= 0");
            return;
        }
        timer = Duration;
        if (param.initDegree > 0)
        {
            // Example: the default initDegree 0.4 makes the target move at 40% speed, in place of
            // the 0.3 default.
            speedMod.SetValue(param.initDegree);
        }
        stackLevel = 1;

        // Speed and attack modifiers go only on enemy-layer targets that have a character; the
        // defence block below finds the character on its own when this block was skipped.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            if (target.GetComponent<IAttributeContainerReference<Character>>() != null)
            {
                targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            }
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(AttributeEnum.Speed).AddModifier(speedMod);
                targetCharacter.GetAttribute(AttributeEnum.AttackInterval).AddModifier(attackIntervalMod);
            }
        }

        if (target != null && Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_frozen_reduceDef"))
        {
            if (targetCharacter == null)
            {
                var hasDescendantCharacter = target.GetComponent<IAttributeContainerReference<Character>>();
                if (hasDescendantCharacter != null)
                {
                    targetCharacter = hasDescendantCharacter.GetClassInstance();
                }
            }
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(AttributeEnum.Defence).AddModifier(defMod);
            }
        }

        if (target_Effectable != null) 
        {
            colorMod.additive = frozenAdditiveColor * frozenColorDegree;
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        // Example: a 10-second chill gives a frozen duration of 10 * 0.2 = 2 s; a chill of 20
        // seconds or more gives a fixed 10 s.
        frozenParam.duration = param.duration < 20 ? param.duration * currentFrozenEffectDurationMultiplier : 10;
        if (param.initDegree > 0)
        {
            speedMod.SetValue(param.initDegree);
        }
    }
    public override void Update()
    {
        if (!isActive)
        {
            return;
        }
        if (timer > 0f)
        {
            // Die runs on the frame after the timer goes below zero.
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0f;
            this.Die();
        }
    }
    /// <summary>
    /// Removes the speed and attack modifiers, and the defence modifier if the keyword is still
    /// active, takes off the tint, then sets the stack cap back to 1 and the upgrade flag to false,
    /// so a caller must set these again before the next use.
    /// </summary>
    public override void Die()
    {
        currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;

        ClearStack();

        // The value is set back before removal, so a later Start begins from the base multiplier
        // and not from a halved one.
        speedMod.value = baseChilledSpeedMultipiler;
        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(AttributeEnum.Speed).RemoveModifier(speedMod);
            targetCharacter.GetAttribute(AttributeEnum.AttackInterval).RemoveModifier(attackIntervalMod);

            if (Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_frozen_reduceDef"))
            {
                targetCharacter.GetAttribute(AttributeEnum.Defence).RemoveModifier(defMod);
            }
        }

        if (target_Effectable != null)
        {
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }
        canUpgradeToFreeze = false;
        maxStackLevel = 1;
        base.Die();
    }
    /// <summary>
    /// Below the cap, each stack restarts a running timer and halves the speed multiplier. Example:
    /// 0.4, then 0.2 after one stack, then 0.1 after two. At the cap it adds a frozen effect when
    /// canUpgradeToFreeze is set, and otherwise keeps the timer refreshed.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        if (!isStackable)
        {
            return;
        }

        if (target == null)
        {
            Die();
            return;
        }

        if (stackLevel < maxStackLevel)
        {
            if (timer > 0)
            {
                timer = Duration;
            }
            stackLevel += level;
            //precondition:stackLevel起始为1
            stackLevel = Mathf.Clamp(stackLevel, 0, maxStackLevel);

            speedMod.value *= chilledSpeedMultiplierStep;
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(AttributeEnum.Speed).AddModifier(speedMod);
            }

            if (target_Effectable != null)
            {
                colorMod.additive = frozenAdditiveColor * frozenColorDegree;
                target_ChangeColorMod.PushColorChange(colorMod);
            }
        }
        if (stackLevel == maxStackLevel)
        {
            if (canUpgradeToFreeze)
            {
                // The frozen effect uses frozenParam, whose duration Start has already worked out
                // from the chill duration.
                var effect = Singleton<BattleEffectPool>.Instance.Get(
                    BattleEffectName.frozen,
                    frozenParam,
                    sender);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(
                    target,
                    null,
                    (x, y) =>
                    {
                        x.Add(effect, false);
                    });
                }
            }
            else if (timer > 0f)
            {
                timer = Duration;
            }

            if (timer > 0f)
            {
                timer = Duration;
            }
        }
    }
}

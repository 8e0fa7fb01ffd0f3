/*
 * Makes a target dance for a set time: it stuns it, plays a dance animation, takes off its
 * equipment and can set its defence to a fixed negative value. Each frame Update counts the timer
 * down to Die. If enabled, it also pulls the target toward the stage center at intervals and deals
 * damage that grows with the stack. AddStack adds stacks only while damage is enabled, renewing
 * the stun and speeding up the animation. Die undoes each change made in Start and AddStack.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class BattleEffectDance : BattleEffect
{
    public bool canBeSuckedToCenter = false;
    public bool canDealDOTDamage = false;
    public float baseDamage = 0f;

    public float suckInterval = 0.5f;
    public float suckForce = 100000;
    /// <summary>
    /// Starting at -99 makes the first pull and first damage check pass at once.
    /// </summary>
    float lastSuckTime = -99;

    public float damageInterval = 1f;
    float lastDamageTime = -99f;

    EffectableObjectColorMod colorMod;
    public DanceType danceType = DanceType.fancy;

    AttributeModifier defMod;
    Rigidbody targetRigidBody;
    CustomAttribute defAttribute;
    AnimationClip targetAnimationClip;

    AttributeModifier animSpeedMod;

    Color danceAdditiveColor = new Color(150 / 255f, 20 / 255f, 120 / 255f);
    public BattleEffectDance(Character _sender)
    {
        attribute.name = BattleEffectName.dance;
        attribute.element = ElementType.Electricity;
        sender = _sender;
        this.genes = BattleEffectGenre.dance;

        colorMod = new EffectableObjectColorMod(
            "BattleEffectDance",
            false,
            Color.white,
            true,
            danceAdditiveColor);
        // An Equal modifier, so the defence becomes this value instead of being shifted by it.
        defMod = new AttributeModifier(0, AttributeModifierAlgorithmType.Equal);

        isStackable = true;
        stackLevel = 1;
        // Set here through the property, so stacking is limited in practice only by
        // canDealDOTDamage.
        MaxStackLevel = 9999;
        animSpeedMod = new AttributeModifier(0, AttributeModifierAlgorithmType.Addition);

        durationFade = false;
    }
    public override void Start(GameObject _target)
    {
        base.Start(_target);
        timer = Duration;

        // Example: initDegree 20 or -20 both give -20; an initDegree of 0 leaves the value at 0,
        // so no defence modifier is added.
        defMod.value = -Mathf.Abs(param.initDegree);

        ExecuteEvents.Execute<IFaintable>(
            target,
            null,
            (x, y) =>
            {
                // The stun lasts exactly as long as the effect; AddStack restarts both together.
                x.EnterFaint(Duration);
            });

        ExecuteEvents.Execute<CharacterAnim>(
            target,
            null,
            (x, y) =>
            {
                x.OnAnimDance(danceType);
            });

        ExecuteEvents.Execute<IEquipmentOwner>(
            target,
            null,
            (x, y) => 
            {
                x.UnequipAll();
            });

        if (defMod.value < 0
            && ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
        {
            var character = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
            if (character != null)
            {
                defAttribute = character.GetAttribute(AttributeEnum.Defence);
                if (defAttribute != null)
                {
                    defAttribute.AddModifier(defMod);
                }
            }
        }

        // Read once here; without a Rigidbody the pull toward the center is skipped.
        targetRigidBody = target.GetComponent<Rigidbody>();
    }
    public override void Update()
    {
        if (!isActive)
        {
            return;
        }
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0f;
            this.Die();
        }

        if (canBeSuckedToCenter)
        {
            if (Time.time - lastSuckTime > suckInterval
                && targetRigidBody != null)
            {
                lastSuckTime = Time.time;

                Vector3 suckDirection = SingleInstance<BattleController>.Instance.CurrentStage.StageCenter
                    - target.transform.position;

                // Compares squared distance with 4 * 4 = 16, so targets within 4 units of the
                // center are not pulled.
                if (suckDirection.sqrMagnitude > 4f * 4)
                {
                    Vector3 dir = suckDirection.normalized;
                    // The force is added once per suckInterval, not every frame.
                    targetRigidBody.AddForce(dir * suckForce);
                }
            }
        }
        if (canDealDOTDamage)
        {
            if (Time.time - lastDamageTime > damageInterval)
            {
                lastDamageTime = Time.time;

                CalculatedDamageData damageData = CalculatedDamageData.One;

                if (sender != null
                    && sender.MyGameObject != null)
                {
                    // Damage is baseDamage times the stack, clamped to at least 1; example: base
                    // 10 at stack 3 deals 30. Without a sender object, the current player's hero
                    // is named as the source.
                    damageData = new CalculatedDamageData(
                        baseDamage
                        * Mathf.Clamp(stackLevel, 1, MaxStackLevel),
                        Relation.none,
                        false,
                        sender.MyGameObject);
                }
                else
                {
                    damageData = new CalculatedDamageData(
                        baseDamage
                        * Mathf.Clamp(stackLevel, 1, MaxStackLevel),
                        Relation.none,
                        false,
                        Singleton<GlobalGameController>.Instance
                        .CurrentPlayer.CurrentHero.MyGameObject);
                }
                ExecuteEvents.Execute<IOnAppyDamage>(
                    target,
                    null,
                    (x, y) =>
                    {
                        x.OnApplyDamage(
                            damageData,
                            true);
                    });
            }
        }
    }
    /// <summary>
    /// Ignored unless damage is enabled and the stack is below the cap; each added stack renews the
    /// timer and stun, and adds one level regardless of the level argument.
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

        if (canDealDOTDamage)
        {
            if (stackLevel < maxStackLevel)
            {
                timer = Duration;
                ExecuteEvents.Execute<IFaintable>(
                    target,
                    null,
                    (x, y) =>
                    {
                        x.EnterFaint(Duration);
                    });
                stackLevel += 1;
                // Animation speed bonus is stack / 4 capped at 1: stack 2 gives 0.5, stack 4 and
                // above gives 1.
                animSpeedMod.value = Mathf.Clamp(
                    stackLevel / 4f,
                    0f,
                    1f);

                ExecuteEvents.Execute<CharacterAnimLogic>(
                    target,
                    null,
                    (x, y) =>
                    {
                        x.AddAnimatorSpeedModifier(animSpeedMod);
                    });
            }
        }
    }

    /// <summary>
    /// Undoes Start in reverse: ends the dance animation, puts equipment back, ends the stun and
    /// removes the defence modifier, then sets the stack back to 1 and both feature flags to false,
    /// so a caller must enable them again for the next use.
    /// </summary>
    public override void Die()
    {
        ExecuteEvents.Execute<CharacterAnim>(
                target,
                null,
                (x, y) =>
                {
                    x.OnAnimDanceOver();
                });

        ExecuteEvents.Execute<IEquipmentOwner>(
            target,
            null,
            (x, y) =>
            {
                x.EquipAll();
            });

        ExecuteEvents.Execute<IFaintable>(
            target,
            null,
            (x, y) =>
            {
                x.ExitFaint();
            });

        if (defAttribute != null)
        {
            defAttribute.RemoveModifier(defMod);
            defAttribute = null;
        }
        stackLevel = 1;

        canDealDOTDamage = false;
        canBeSuckedToCenter = false;
        ExecuteEvents.Execute<CharacterAnimLogic>(
                        target,
                        null,
                        (x, y) =>
                        {
                            // Removes the animation speed modifier that AddStack may have added,
                            // which also brings back normal animator speed.
                            x.RemoveAnimatorSpeedModifier(animSpeedMod);
                        });

        base.Die();
    }
}

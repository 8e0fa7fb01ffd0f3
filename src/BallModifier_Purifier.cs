/*
 * Seals enemies the ball touches with stacking exorcised effects and later turns those stacks into
 * damage and elemental effects. OnTriggerEnter feeds applySeal, which starts a new seal or adds
 * stacks, and from level 3 also deals instant damage to an enemy that is already sealed. Update
 * watches both flipper buttons and calls purifyAllStacks when they are pressed nearly together.
 * That method picks the next living hero in turn, damages each active sealed enemy by its stack
 * count, applies that hero's element through addEffect and spends one stack. The aura object is
 * detached from the ball and moved to the ball's position every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BallModifier_Purifier : BallModifier
{
    /// <summary>
    /// Frame numbers of the latest left and right flipper presses seen by Update; they are
    /// refreshed only while the purify gate in Update is open.
    /// </summary>
    protected int purify_lastLeftFlipperFrame;
    protected int purify_lastRightFlipperFrame;

    [Header("Trigger Purify")]
    public int purify_intervalInFrame = 2;

    /// <summary>
    /// Frame of the last purify attempt; it is set even when no living hero is found, so the
    /// interval still throttles retries.
    /// </summary>
    protected int purify_lastFrame;
    /// <summary>
    /// Round-robin cursor into the hero list; -1 or any out-of-range value is wrapped to 0 before
    /// use.
    /// </summary>
    protected int purify_lastHeroIndex = -1;

    [Header("Level 1-5")]
    public BattleEffect.BasicParam exorcisedEffectParam;
    public float baseDamagePerStack = 25f;
    public float baseDamagePerStackScaling = 25f;
    public float baseElementalScaling = 0.2f;
    public float elementalScalingPerLevel = 0.1f;
    public GameObject fxPurify;
    public GameObject vfx_aura;

    [Header("Level 3-5")]
    public int baseInstantStackCap = 1;
    public int instantStackCapPerLevel = 1;

    [Header("Level 5")]
    public float nonRemovalChance = .5f;

    public ElementData[] elementDataArray;

    protected float CalculatedDamagePerStack
    {
        get
        {
            // The flat part grows per level and the Special attribute part scales with a per-level
            // factor; with level 3 and Special 100 this gives 25 + 2*25 + (0.2 + 2*0.1)*100 = 115.
            return this.baseDamagePerStack
                + (this.level - 1) * this.baseDamagePerStackScaling
                + (this.baseElementalScaling + (this.Level - 1) * this.elementalScalingPerLevel) * owner.GetAttribute(AttributeType.Special).CurrentValue;
        }
    }
    protected int CalculatedInstantStacks
    {
        get
        {
            // Cap on the stacks paid out instantly when resealing: 0 below level 3, then 1, 2 and
            // 3 at levels 3, 4 and 5 with the default values.
            if (this.Level >= 3)
            {
                return this.baseInstantStackCap + (this.instantStackCapPerLevel * (this.Level - 3));
            }

            return 0;
        }
    }

    [System.Serializable]
    public struct ElementData
    {
        public ElementType element;
        public Color color;
        public BattleEffectName effectName;
        public BattleEffect.BasicParam effectParam;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (this.vfx_aura != null)
        {
            // Unparenting lets the aura keep a fixed world rotation instead of turning with the
            // ball; Update then copies only the position.
            if (this.vfx_aura.transform.parent == this.transform)
            {
                this.vfx_aura.transform.SetParent(null);
                this.vfx_aura.transform.localRotation = Quaternion.identity;
            }
            this.vfx_aura.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.vfx_aura != null)
        {
            this.vfx_aura.gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();
        if (this.vfx_aura != null)
        {
            this.vfx_aura.transform.position = this.transform.position;
        }

        // The whole flipper check is skipped while the ball rests between both flippers, and until
        // purify_intervalInFrame frames have passed since the last purify.
        if (!this.pinballPhysicLogic.IsAtCenterOfBothFlippers && Time.frameCount - this.purify_lastFrame >= purify_intervalInFrame)
        {
            InputController input = SingleInstance<InputController>.Instance;
            if (input.IsPressingLeftDown)
                purify_lastLeftFlipperFrame = Time.frameCount;
            if (input.IsPressingRightDown)
                purify_lastRightFlipperFrame = Time.frameCount;

            // The two press ages must add up to at most 2: a left press this frame and a right
            // press two frames ago (0 + 2) trigger, but ages 1 and 2 (total 3) do not.
            if (Time.frameCount - this.purify_lastLeftFlipperFrame + Time.frameCount - this.purify_lastRightFlipperFrame <= 2)
                purifyAllStacks();
        }
    }

    protected void applySeal(GameObject target, int amount)
    {
        // Targets without an IEffectable handler cannot carry the seal, so nothing happens to
        // them.
        if (!ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            return;
        }

        var effectable = target.GetComponent<IEffectable>();
        var battleEffect = effectable.GetEffect(BattleEffectName.exorcised);
        if (battleEffect != null)
        {
            // From level 3, resealing deals damage for the current stacks, at least 1 and at most
            // CalculatedInstantStacks, before the new stacks are added; at level 4 with 5 stacks
            // that is 2 stacks of damage.
            if (this.Level >= 3)
            {
                this.dealDamage(target, Mathf.Clamp(battleEffect.StackLevel, 1, this.CalculatedInstantStacks));
            }
            battleEffect.AddStack(amount);
        }
        else
        {
            // A first seal is taken from the shared effect pool with the owner as its source and
            // added through the event system; a null from the pool adds nothing.
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorcisedEffectParam, owner);
            if (effect != null)
            {
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                {
                    x.Add(effect, false);
                });
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
        {
            this.applySeal(other.gameObject, 1);
        }
    }

    public virtual void purifyAllStacks()
    {
        BattleController battleController = SingleInstance<BattleController>.Instance;
        // Purifying runs only while the battle is in the stage state; otherwise it returns without
        // touching purify_lastFrame.
        if (battleController == null || battleController.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }

        this.purify_lastFrame = Time.frameCount;

        Hero target = null;

        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;

        // Walks the hero list from the saved cursor, wrapping to 0, until a living hero is found;
        // the cursor ends one past the chosen hero, so the next purify starts with the following
        // one. The 100-step cap stops the loop when every hero is dead.
        for (int counter = 100; target == null && counter > 0; counter--)
        {
            int count = heroSequence.heros.Count;
            if (this.purify_lastHeroIndex >= count || this.purify_lastHeroIndex < 0)
            {
                this.purify_lastHeroIndex = 0;
            }
            var hero = heroSequence.heros[this.purify_lastHeroIndex];
            if (!hero.MyHealth.IsDead)
            {
                target = hero;
            }
            this.purify_lastHeroIndex++;
        }

        if (target == null)
        {
            return;
        }

        // The effect tint comes from the element entry matching the chosen hero, with yellow when
        // no entry matches.
        Color fxPurifyColor = Color.yellow;

        for (int i = 0; i < this.elementDataArray.Length; i++)
        {
            if (this.elementDataArray[i].element == target.Element)
            {
                fxPurifyColor = this.elementDataArray[i].color;
                break;
            }
        }

        List<GameObject> enemyUnits = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        for (int i = 0; i < enemyUnits.Count; i++)
        {
            GameObject zombie = enemyUnits[i];
            if (!zombie.activeSelf)
            {
                continue;
            }

            IEffectable effectable = zombie.GetComponent<IEffectable>();
            if (effectable != null)
            {
                List<BattleEffect> effects = effectable.List;
                // Only the first exorcised effect on each enemy is used; the break after it leaves
                // the rest of the list untouched.
                for (int j = 0; j < effects.Count; j++)
                {
                    BattleEffect battleEffect = effects[j];
                    if (battleEffect.EffectName == BattleEffectName.exorcised)
                    {
                        // Damage and elemental duration both use the stack count read before a
                        // stack is removed; 3 stacks at 115 per stack deal 345.
                        this.dealDamage(zombie, battleEffect.StackLevel);

                        GameObject instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fxPurify, zombie.transform.position, this.fxPurify.transform.rotation);
                        // A pooled instance without a ParticleSystem throws here; the error is
                        // logged and purifying carries on.
                        try
                        {
                            var particleSystem = instance.GetComponent<ParticleSystem>();
                            var main = particleSystem.main;
                            main.startColor = fxPurifyColor;
                        }
                        catch
                        {
                            Debug.LogErrorFormat("Failed to set the color for purify fx instance.");
                        }
                        this.addEffect(zombie, target.Element, target, battleEffect.StackLevel);

                        // Each purify spends one stack; at level 5, a roll of Random.Range(0,1) at
                        // or below nonRemovalChance adds it back, about half the time with 0.5.
                        battleEffect.RemoveStack(1);
                        if (this.Level >= 5 && UnityEngine.Random.Range(0f, 1f) <= this.nonRemovalChance)
                        {
                            battleEffect.AddStack(1);
                        }

                        break;
                    }
                }
            }
        }
    }

    public void dealDamage(GameObject target, int stacks)
    {
        // Damage is stacks times CalculatedDamagePerStack truncated to int, with Relation.none and
        // no crit; 2 stacks at 62.5 per stack give 125.
        CalculatedDamageData damageData = new CalculatedDamageData((int)((stacks) * this.CalculatedDamagePerStack), Relation.none, false);
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
        {
            x.OnApplyDamage(damageData, true);
        });
    }

    public virtual void addEffect(GameObject target, ElementType Element, Character source, int StackLevel)
    {
        // Only the first element entry matching Element is used; if none matches, no effect is
        // added.
        for (int i = 0; i < this.elementDataArray.Length; i++)
        {
            if (this.elementDataArray[i].element == Element)
            {
                try
                {
                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(this.elementDataArray[i].effectName, this.elementDataArray[i].effectParam, source);

                    //Duration=Stack-level * base duration
                    effect.param.duration *= StackLevel;

                    // A chill applied this way may upgrade to a freeze, with the frozen duration
                    // multiplier set to 0.5.
                    if (effect is BattleEffectChill)
                    {
                        ((BattleEffectChill)effect).canUpgradeToFreeze = true;
                        ((BattleEffectChill)effect).currentFrozenEffectDurationMultiplier = 0.5f;
                    }

                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                    {
                        x.Add(effect, false);
                    });
                }
                catch
                {
                    // Any exception while building or adding the effect, such as a null from the
                    // pool, is logged and the element is skipped for this target.
                    Debug.LogErrorFormat("Failed to append element {0} to target.", Element);
                }
                break;
            }
        }
    }
}

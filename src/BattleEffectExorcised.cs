/*
 * Applies a stackable debuff that lowers the target's defence and slows its movement, and attaches
 * one seal amulet per stack to the target's body pivots. Start sets up the first stack by reading
 * the target's Character attributes and registering modifiers. AddStack and RemoveStack then
 * rescale the defence modifier and add or remove amulets. Update counts the timer down and can
 * deal damage whenever the target moves, and Die undoes every modifier, amulet and animation. An
 * optional link, set by LinkToOtherExorcisedObject, passes part of the damage dealt to other
 * exorcised zombies onto this target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectExorcised : BattleEffect
{
    /// <summary>
    /// When this keyword is true in the KeywordPool, Start marks the effect as unpurgeable.
    /// </summary>
    public const string kw_damageOnMovement = "effect_exorcised_damageOnMovement";

    /// <summary>
    /// Multiplies move speed linearly, so the target moves at 60% of its speed while the effect
    /// lasts.
    /// </summary>
    private float speedModVal = 0.6f;
    /// <summary>
    /// Defence penalty per unit of initDegree magnitude, scaled by stack level in AddStack and
    /// RemoveStack.
    /// </summary>
    private int defModVal = -3;

    private CustomAttribute attr_def;
    private CustomAttribute attr_moveSpeed;

    private AttributeModifier attrMod_def;
    private AttributeModifier attrMod_moveSpeed;

    /// <summary>
    /// Static, so every instance shares one loaded prefab; ClearReference sets it to null so the
    /// next constructor loads it again.
    /// </summary>
    private static GameObject item_amulet_prefab;
    private List<GameObject> item_amulets_list;

    private float defaultDuration = 10f;

    private CalculatedDamageData damageData;

    /// <summary>
    /// Movement-damage state: the threshold is a squared distance, so 1 means one world unit of
    /// travel from dom_startPosition.
    /// </summary>
    private bool dom_enabled = false;
    private Vector3 dom_startPosition;
    private float dom_squredDistanceThreshold = 1f;
    private int dom_damagePerStack;
    private CalculatedDamageData dom_damageData;

    /// <summary>
    /// Used by the zombie-damaged handler: the fraction of another exorcised zombie's damage that
    /// this target also takes.
    /// </summary>
    private float linkDamageMultiplier;
    private CalculatedDamageData linkedDamageData;

    public BattleEffectExorcised(Character _sender)
    {
        attribute.name = BattleEffectName.exorcised;
        attribute.element = ElementType.None;

        sender = _sender;

        genes = BattleEffectGenre.debuff;

        isStackable = true;
        maxStackLevel = 4;

        attrMod_def = new AttributeModifier(defModVal, AttributeModifierAlgorithmType.Addition);
        attrMod_moveSpeed = new AttributeModifier(speedModVal, AttributeModifierAlgorithmType.LinearMultiplication);

        // Capacity matches maxStackLevel, since each stack adds at most one amulet.
        item_amulets_list = new List<GameObject>(maxStackLevel);
        if (item_amulet_prefab == null)
        {
            item_amulet_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath(
                "item_heroHunter_seal", PrefabsGenre.Items));
        }

        dom_damageData = new CalculatedDamageData(20, Relation.none, false);
    }

    public override void ClearReference()
    {
        item_amulet_prefab = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Props are not affected, so the effect ends at once before any modifier or amulet is
        // added.
        if (_target.CompareTag(GlobalSettings.tag_prop))
        {
            Die();
            return;
        }

        if (param.duration <= 0f)
        {
            param.duration = defaultDuration;
        }

        // effect time must be positive
        if (Duration <= 0)
        {
            Debug.LogError("fTime <= 0");
            return;
        }

        // Only the magnitude of initDegree is used later, so any value of zero or above becomes
        // -1, giving a default magnitude of 1.
        if (param.initDegree >= 0)
        {
            param.initDegree = -1f;
        }

        timer = Duration;
        stackLevel = 1;

        if(ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target))
        {
            Character c = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
        
            attr_def = c.GetAttribute(BaseAttributeName.def);
            attr_moveSpeed = c.GetAttribute(BaseAttributeName.moveSpeed);
        }

        if(ExecuteEvents.CanHandleEvent<ZombieAnimLogic>(target))
        {
            ExecuteEvents.Execute<ZombieAnimLogic>(target, null, (x, y) => x.OnAnimExorcise());
        }

        if (attr_def != null)
        {
            // trigger once for the first time
            attrMod_def.SetValue(defModVal * Mathf.Abs(param.initDegree));
            // With the default degree this is -3 * 1 = -3 defence for stack 1.
            attr_def.AddModifier(attrMod_def);
        }

        if (attr_moveSpeed != null)
        {
            attr_moveSpeed.AddModifier(attrMod_moveSpeed);
        }

        if(sender != null)
        {
            // Each amulet spawned while a sender exists hits the target for the sender's current
            // attack value.
            damageData.damage = (int)(sender.GetAttribute(BaseAttributeName.atk).CurrentValue * 1f);
        }
        else
        {
            damageData.damage = 1;
        }

        // The purge flag is set again on every Start from the current keyword state.
        if(Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_damageOnMovement))
        {
            canBePurged = false;
        }
        else
        {
            canBePurged = true;
        }

        SpawnAmulet();
    }

    /// <summary>
    /// Parents a pooled amulet to the pivot for the current stack and, when there is a sender,
    /// applies damageData to the target.
    /// </summary>
    private void SpawnAmulet()
    {
        if (item_amulet_prefab != null)
        {
            GenericCharacterBody body = target.GetComponent<GenericCharacterBody>();
            if (body != null)
            {
                // Stack 1 uses pivot 0. Once stackLevel exceeds the number of pivots, no amulet is
                // added, but the damage below still runs.
                Transform targetPivot = GetValidInstallPivot(stackLevel - 1, body.sealPivots);
                if (targetPivot != null)
                {
                    GameObject item = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(item_amulet_prefab,
                        targetPivot.transform.position, targetPivot.transform.rotation, targetPivot);
                    // The pooled object is reset to sit exactly on the pivot at unit scale.
                    item.transform.localScale = Vector3.one;
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localRotation = Quaternion.identity;

                    item_amulets_list.Add(item);
                }
            }

            if(sender != null)
            {
                // Inside the prefab check, so the hit is dealt only when the amulet prefab was
                // loaded.
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(damageData, true));
            }
        }
    }

    /// <summary>
    /// Returns the most recently added amulet to the pool, matching the LIFO order in which
    /// SpawnAmulet adds them.
    /// </summary>
    private void RemoveAmulet()
    {
        if(item_amulets_list.Count > 0)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(
                item_amulets_list[item_amulets_list.Count - 1].gameObject);
            item_amulets_list.Remove(item_amulets_list[item_amulets_list.Count - 1]);
        }
    }

    /// <summary>
    /// Returns null rather than throwing when the index is past the end of the pivot array.
    /// </summary>
    private Transform GetValidInstallPivot(int index, Transform[] pivots)
    {
        if(index >= pivots.Length)
        {
            return null;
        }

        return pivots[index];
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (dom_enabled)
        {
            // Damage is dealt per unit of travel: the start position resets after each hit, e.g. 5
            // damage per stack at stack 3 deals 15 each time the target moves more than one unit.
            if (Vector3.SqrMagnitude(target.transform.position - dom_startPosition) > dom_squredDistanceThreshold)
            {
                dom_startPosition = target.transform.position;
                dom_damageData.damage = dom_damagePerStack * stackLevel;
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(dom_damageData, true));
            }
        }

        // Die runs on the frame after the timer goes below zero, and the timer is clamped to 0
        // first.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0;
            Die();
        }
    }

    public override void Die()
    {
        // Removes the link subscription so the static event keeps no reference to this effect.
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

        if (attr_def != null)
        {
            attr_def.RemoveModifier(attrMod_def);
        }

        if (attr_moveSpeed != null)
        {
            attr_moveSpeed.RemoveModifier(attrMod_moveSpeed);
        }

        for(int i = 0; i < item_amulets_list.Count; i++)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(item_amulets_list[i].gameObject);
        }

        item_amulets_list.Clear();

        if (ExecuteEvents.CanHandleEvent<ZombieAnimLogic>(target))
        {
            ExecuteEvents.Execute<ZombieAnimLogic>(target, null, (x, y) => x.OnAnimUnExorcise());
        }

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (!isStackable || !IsActivated) 
        {
            return;
        }

        int count = 0;
        // Adds at most `level` stacks and never exceeds maxStackLevel (4), so asking for 10 stacks
        // at level 3 adds one.
        while (stackLevel < maxStackLevel && count < level)
        {
            count++;

            stackLevel++;

            // Recomputed from scratch for the new level: with magnitude 1, stack 2 gives
            // RoundToInt(-3 * 1 * 2) = -6.
            attrMod_def.value = Mathf.RoundToInt(defModVal * Mathf.Abs(param.initDegree) * stackLevel);
            if(attr_def != null)
            {
                attr_def.AddModifier(attrMod_def);
            }

            SpawnAmulet();
        }

        // Refreshes the full duration only while the effect is still counting down.
        if (timer > 0)
        {
            timer = Duration;
        }
    }

    public override void RemoveStack(int level = 1)
    {
        base.RemoveStack(level);

        if (!isStackable)
        {
            return;
        }

        int count = 0;
        // Removes up to `level` stacks, taking one amulet off per stack and recomputing the
        // defence value for the lower level.
        while (stackLevel > 0 && count < level)
        {
            count++;

            stackLevel--;

            attrMod_def.value = Mathf.RoundToInt(defModVal * Mathf.Abs(param.initDegree) * stackLevel);
            if(attr_def != null)
            {
                attr_def.AddModifier(attrMod_def);
            }
            RemoveAmulet();

            // Reaching zero stacks ends the effect through Die.
            if(stackLevel <= 0)
            {
                Die();
            }
        }
    }

    public void LinkToOtherExorcisedObject(float _linkDamageMultiplier)
    {
        linkDamageMultiplier = _linkDamageMultiplier;

        // Subscribes to a static event raised for any damaged zombie. Die unsubscribes.
        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        // Skips damage that has no source and damage to this effect's own target, so the link
        // never feeds damage back to the target it was dealt to.
        if (damageData.source != null && zombie.gameObject != null && zombie.gameObject != target)
        {
            IEffectable effectable = zombie.GetComponent<IEffectable>();
            if (effectable != null && effectable.ContainsEffect(BattleEffectName.exorcised))
            {
                // Passes on the given fraction with a minimum of 1, e.g. 50 damage at 0.2 gives
                // 10, while 3 damage at 0.2 still gives 1. Sent silent and with false as the last
                // argument.
                linkedDamageData.damage = Mathf.Max(1, (int)(damageData.damage * linkDamageMultiplier));
                linkedDamageData.silent = true;
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(linkedDamageData, false));
            }
        }
    }
}

/*
 * Keeps a reference-counted list of objects on damagableLayerWhenTouching that are inside its
 * trigger, and hits them only when Trigger is called. OnTriggerEnter and OnTriggerExit feed
 * TargetEnters and TargetLeaves, which count colliders per object so that an object stays listed
 * until all of its colliders have left. Trigger runs DamageTarget on each listed object.
 * DamageTarget takes the current hero as owner, builds the damage, and applies sound, damage, FX,
 * stun, a pooled effect and an attribute modifier. Dead targets are pruned afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTrigger: MonoBehaviour, IHasOwner<Character>, IEventSystemHandler
{
    /// <summary>
    /// fix deals damage as it is; multiplier scales it by the owner's attack.
    /// </summary>
    public DamageMode damageMode;
    public enum DamageMode {
        fix,
        multiplier
    }

    public LayerMask damagableLayerWhenTouching;
    public float damage = 1f;
    protected CalculatedDamageData calculatedDamageData;

    [Header("Effect")]
    public BattleEffectName additionalEffect = BattleEffectName.none;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public bool ignoreSuicideBombs;
    public AudioClip[] audio_hitAudio;

    [Header("Hit Stun")]
    public bool appliesHitStun;
    public float hitStunDuration;

    [Header("Modifier")]
    public bool appliesModifier;
    public CharacterAttributeModifier attributeModifierData;
    protected AttributeModifier attributeModifier;

    [Header("FX")]
    public bool spawnHitFX;
    public GameObject hitFX;
    public Vector3 spawnOffset;
    public Vector3 spawnRotation;

    /// <summary>
    /// Reset to the current player's hero on every DamageTarget call.
    /// </summary>
    protected Character owner;

    protected List<ObjectInTrigger> objectsInTrigger = new List<ObjectInTrigger>();

    /// <summary>
    /// One entry per GameObject; count is how many of its colliders are inside, and targetHealth is
    /// cached on entry for the dead check.
    /// </summary>
    protected class ObjectInTrigger
    {
        public GameObject target;
        public int count;
        public IHealth targetHealth;

        public ObjectInTrigger()
        {
        }

        public void addTarget(GameObject _target)
        {
            target = _target;
            targetHealth = _target.GetComponent<IHealth>();
        }

        public int addCount(int amount)
        {
            count += amount;
            return count;
        }

    }

    /// <summary>
    /// Every entry is damaged before dead ones are removed, so the list does not change while it is
    /// being enumerated.
    /// </summary>
    public void Trigger()
    {
        foreach (ObjectInTrigger oit in objectsInTrigger)
        {
            DamageTarget(oit.target);
        }

        removeDeadTargets();
    }

    protected void clearTargets()
    {
        objectsInTrigger.Clear();
    }

    protected void DamageTarget(GameObject target)
    {
        // e.g. in multiplier mode with attack at 40 and damage 1.5, the hit is 60; in fix
        // mode, or with no hero, it is 1.5, with the hero's GameObject or null as source.
        SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        if(this.damageMode == DamageMode.multiplier && owner != null)
        {
            calculatedDamageData = new CalculatedDamageData(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * damage, Relation.none, false, owner.MyGameObject);
        }
        else
        {
            calculatedDamageData = new CalculatedDamageData(damage, Relation.none, false, owner != null ? owner.MyGameObject : null);
        }
        
        // The damage data is built before this check, so it is refreshed even when the target is
        // gone.
        if (target == null) // 避免目标突然被销毁造成调用为空
        {
            return;
        }

        if (this.ignoreSuicideBombs && target.GetComponent<SuicideBomberMove>() != null)
        {
            return;
        }

        if (audio_hitAudio != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hitAudio, false);
        }

        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(calculatedDamageData, true));


        var targetHealth = target.GetComponent<IHealth>();

        if (spawnHitFX)
        {
            if (hitFX != null && targetHealth != null && !targetHealth.IsDead)
            {
                spawnFX(target);
            }
            else
            {
                Debug.LogFormat("{0} [Damagable On Touch] tried to spawn a null Prefab object for its hitFX, make sure you set it. or set spawnHitFX to false.", gameObject.name);
            }
        }

        // Unlike the touch zone, there is no HP threshold here; any target with IHealth is
        // stunned.
        if (appliesHitStun && targetHealth != null)
        {
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(this.hitStunDuration, HitDegree.mid, HitAnimWay.normal, true));
        }

        if (this.additionalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target) == true)
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(this.additionalEffect, owner);
            if (this.freezeIfChilled && effect is BattleEffectChill)
            {
                (effect as BattleEffectChill).currentFrozenEffectDurationMultiplier = 1;
                (effect as BattleEffectChill).canUpgradeToFreeze = true;
            }
            effect.param = this.effectParam;

            if (effect != null)
            {
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect, false));
            }
        }

        // The modifier is added again on every Trigger call while the target stays inside.
        if (appliesModifier)
        {
            ZombieLogic zLogic = target.GetComponent<ZombieLogic>();
            if (zLogic != null)
            {
                applyModifier(zLogic.ZombieInstance.GetAttribute((int)this.attributeModifierData.attributeName));
            }
        }
    }

    protected void spawnFX(GameObject target)
    {
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.hitFX, target.transform.position + this.spawnOffset, Quaternion.Euler(this.spawnRotation));
    }

    protected void TargetEnters(GameObject target)
    {
        // A further collider of an object already listed only raises its count; e.g. two colliders
        // entering give count 2.
        int index = objectsInTrigger.FindIndex(oit => oit.target == target);

        if (index < 0)
        {
            ObjectInTrigger newOIT = new ObjectInTrigger();
            newOIT.addTarget(target);
            newOIT.addCount(1);
            objectsInTrigger.Add(newOIT);
        }
        else
        {
            objectsInTrigger[index].addCount(1);
        }
    }

    protected void TargetLeaves(GameObject target)
    {
        int index = objectsInTrigger.FindIndex(oit => oit.target == target);
        if (index >= 0)
        {
            // The modifier is removed on every qualifying exit, before the count is checked, so an
            // object with two colliders has it removed twice as they leave.
            if (appliesModifier)
            {
                ZombieLogic zLogic = target.GetComponent<ZombieLogic>();
                if (zLogic != null)
                {
                    removeModifier(zLogic.ZombieInstance.GetAttribute((int)this.attributeModifierData.attributeName));
                }
            }

            // The entry is dropped only when its count reaches zero; e.g. count 2 needs two exits.
            if (objectsInTrigger[index].addCount(-1) <= 0)
            {
                objectsInTrigger.RemoveAt(index);
            }
        }
    }

    protected void applyModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.AddModifier(attributeModifier);
    }

    protected void removeModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.RemoveModifier(attributeModifier);
    }

    protected void removeDeadTargets()
    {
        // Entries without IHealth are never pruned here; they leave only through TargetLeaves or
        // clearTargets.
        objectsInTrigger.RemoveAll(oit =>
            oit != null &&
            oit.targetHealth != null &&
            oit.targetHealth.IsDead
        );
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(this.damagableLayerWhenTouching.value))
        {
            TargetEnters(other.gameObject);
        }
    }

    protected void OnTriggerExit(Collider other)
    {
        if (other.gameObject.HasLayer(this.damagableLayerWhenTouching.value))
        {
            TargetLeaves(other.gameObject);
        }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

}

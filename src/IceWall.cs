/*
 * Manages one ice wall that freezes enemies touching it until the wall dies. OnEnable randomizes
 * its height and sound pitch and registers for stage completion. Collisions and triggers both feed
 * FreezeTarget, and DelayedDeath schedules the wall's own death. Every enemy it freezes is
 * remembered so OnDisable can end those frozen effects together, and the stage-finished callback
 * kills the wall when the stage ends.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class IceWall : MonoBehaviour, IHasOwner<Character>
{
    public float validCheckfreezeZombieTime = .1f;

    public LayerMask blockLayer;

    protected bool canFreezeZombie;
    protected float lastCheckFreezeZombieTime;

    protected float delay;
    protected float startTime;

    public float maxScaleMultiplier = 1.2f;
    public float minScaleMultiplier = .8f;

    /// <summary>
    /// Each enemy appears here at most once, so one wall freezes an enemy only once while it stays
    /// enabled.
    /// </summary>
    protected List<EffectableObject> frozenObjectList;

    protected Character owner;

    protected virtual void OnEnable()
    {
        canFreezeZombie = true;
        lastCheckFreezeZombieTime = Time.time;
        Vector3 newScale = Vector3.one;
        // Only the height varies, between 0.8 and 1.2 times; x and z stay at 1.
        newScale.y = UnityEngine.Random.Range(minScaleMultiplier, maxScaleMultiplier);
        transform.localScale = newScale;
        if (GetComponent<AudioSource>() != null)
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(.9f, 1.1f);

        BattleController.OnStageFinishedCallbackList.Add(BattleController_OnStageFinished);
    }

    protected virtual void OnDisable()
    {
        canFreezeZombie = false;
        // Relies on Awake having created the list; every effect this wall added is ended here, and
        // the list is emptied for the next use.
        for (int i = 0; i < frozenObjectList.Count; i++)
        {
            var item = frozenObjectList[i];
            if (item != null)
            {
                var frozen_effect = item.GetEffect(BattleEffectName.frozen);
                if (frozen_effect != null)
                    frozen_effect.Die();
            }

        }
        frozenObjectList.Clear();

        StopAllCoroutines();

        BattleController.OnStageFinishedCallbackList.Remove(BattleController_OnStageFinished);
    }

    #region 关卡完成的时候，才回收，不然会有协程报错
    private void BattleController_OnStageFinished(int obj)
    {
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath(0, true));
    }
    #endregion

    protected virtual void Awake()
    {
        frozenObjectList = new List<EffectableObject>();
    }

    protected virtual void FreezeTarget(GameObject other)
    {
        if (canFreezeZombie && CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.enemyLayer))
        {
            var effectable = other.gameObject.GetComponent<EffectableObject>();
            if (effectable != null)
            {
                if (!frozenObjectList.Contains(effectable))
                {
                    frozenObjectList.Add(effectable);
                    var frozen = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                    if (frozen != null)
                    {
                        // The freeze lasts for the wall's remaining life: with a delay of 3.05 and
                        // a hit 1 second after DelayedDeath, the effect gets 2.05 seconds.
                        frozen.param = new BattleEffect.BasicParam(delay - (Time.time - startTime), 1, false);
                    }
                    effectable.Add(frozen);
                }
            }
        }

        // Zombie-tagged objects on the block layer that handle IAmmo are destroyed outright
        // through their death handler.
        if (CustomMethods.HasLayer(other.gameObject, blockLayer.value) && ExecuteEvents.CanHandleEvent<IAmmo>(other.gameObject) && other.CompareTag(GlobalSettings.tag_zombie))
        {
            ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDeath(0, true));
        }
    }

    protected virtual void OnCollisionEnter(Collision other)
    {
        FreezeTarget(other.gameObject);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        FreezeTarget(other.gameObject);
    }

    public virtual void DelayedDeath(float _delay)
    {
        startTime = Time.time;
        // Adds up to 0.1 seconds of random extra delay; the coroutine is skipped if the wall is
        // inactive, but delay and startTime are still recorded.
        delay = _delay + UnityEngine.Random.Range(0f, 0.1f);

        if (gameObject.activeSelf)
            StartCoroutine(DelayedDeathCouroutine(delay));
    }

    IEnumerator DelayedDeathCouroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath(0, true));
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

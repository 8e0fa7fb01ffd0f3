/*
 * Runs the aura as one coroutine, started on each enable, whose handle Stop keeps so it can end
 * the loop. Each pass scans a reused collider buffer and draws a fresh pooled effect for each hit,
 * handing it to that object's IEffectable handler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An aura around a character: after initialDelay, every interval it puts its battle effect on
/// each effectable object of effectableLayer within radius (the owner included), until Stop.
/// </summary>
public class BattleAura : MonoBehaviour
{
    public float initialDelay = 1f;
    public float interval = 1f;
    public float radius = 5f;
    public LayerMask effectableLayer;
    public BattleEffectName effect = BattleEffectName.accelerate;
    public BattleEffect.BasicParam effectParam = new BattleEffect.BasicParam(1f, 1f, false);

    /// <summary>
    /// Reused by every scan; past 50 colliders in range, the rest go unaffected that pass.
    /// </summary>
    readonly Collider[] targets = new Collider[50];
    Coroutine auraCoroutine;

    void OnEnable()
    {
        auraCoroutine = StartCoroutine(AuraCoroutine());
    }

    public void Stop()
    {
        if (auraCoroutine != null)
        {
            StopCoroutine(auraCoroutine);
            auraCoroutine = null;
        }
    }

    IEnumerator AuraCoroutine()
    {
        yield return new WaitForSeconds(initialDelay);
        while (true)
        {
            int count = Physics.OverlapSphereNonAlloc(transform.position, radius, targets, effectableLayer);
            for (int i = 0; i < count; i++)
            {
                BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(effect, effectParam, null);
                if (battleEffect == null)
                    continue;
                // Execute returns false when the object has no IEffectable handler; the unused
                // effect is then ended with Die.
                if (!ExecuteEvents.Execute<IEffectable>(targets[i].gameObject, null, (x, y) => x.Add(battleEffect, false)))
                    battleEffect.Die();
            }
            // A zero or negative interval still waits a tenth of a second between scans.
            yield return new WaitForSeconds(Mathf.Max(0.1f, interval));
        }
    }
}

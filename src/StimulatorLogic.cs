using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Draws characters to this object: while active, every broadcastStimulateInterval seconds it
/// sends a stimulation (attack it, or move to it) to each IStimulatable on targetLayer within
/// broadcastStimulateRadius. Those that accept are reported through delegteOnStimulating, and are
/// released when the stimulator is deactivated.
/// </summary>
public class StimulatorLogic : MonoBehaviour, IStimulator, IActive
{
    public enum StimulatorZone
    {
        Sphere,
    }

    public StimulatorZone stimulatorZone = StimulatorZone.Sphere;
    public LayerMask targetLayer;
    public float broadcastStimulateRadius = 10f;
    public float broadcastStimulateInterval = 1f;
    public StimulationType stimulationType = StimulationType.Attack;
    public int priority = StimulationInfo.PRIORITY_NO_ALERT;
    public ElementType element = ElementType.None;
    public bool showFx = true;
    public bool activateOnStart;
    public bool showGizmos = true;

    public Action<GameObject> delegteOnStimulating;

    bool isActive;
    Coroutine broadcastCoroutine;
    readonly List<GameObject> stimulatedTargets = new List<GameObject>();
    readonly Collider[] colliders = new Collider[50];

    /// <summary>
    /// Enabling resumes broadcasting when the stimulator is active or activates on start;
    /// disabling stops it and releases the drawn characters, keeping the active flag.
    /// </summary>
    void OnEnable()
    {
        if (activateOnStart || isActive)
            Activate();
    }

    void OnDisable()
    {
        bool wasActive = isActive;
        Deactivate();
        isActive = wasActive;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public bool IsActivated { get { return isActive; } }

    public void SetActive(bool active)
    {
        if (active)
            Activate();
        else
            Deactivate();
    }

    public void Activate()
    {
        isActive = true;
        if (broadcastCoroutine == null && isActiveAndEnabled)
            broadcastCoroutine = StartCoroutine(BroadcastCoroutine());
    }

    /// <summary>
    /// Stops broadcasting and lets go of every character this stimulator drew.
    /// </summary>
    public void Deactivate()
    {
        isActive = false;
        if (broadcastCoroutine != null)
        {
            StopCoroutine(broadcastCoroutine);
            broadcastCoroutine = null;
        }
        StimulationInfo info = CreateInfo();
        for (int i = 0; i < stimulatedTargets.Count; i++)
        {
            if (stimulatedTargets[i] != null)
                ExecuteEvents.Execute<IStimulatable>(stimulatedTargets[i], null, (x, y) => x.StopStimulated(info));
        }
        stimulatedTargets.Clear();
    }

    IEnumerator BroadcastCoroutine()
    {
        while (isActive)
        {
            Broadcast();
            yield return new WaitForSeconds(Mathf.Max(0.1f, broadcastStimulateInterval));
        }
        broadcastCoroutine = null;
    }

    void Broadcast()
    {
        StimulationInfo info = CreateInfo();
        int count = Physics.OverlapSphereNonAlloc(transform.position, broadcastStimulateRadius, colliders, targetLayer);
        for (int i = 0; i < count; i++)
        {
            GameObject target = colliders[i].gameObject;
            if (target == gameObject)
                continue;
            bool stimulated = false;
            ExecuteEvents.Execute<IStimulatable>(target, null, (x, y) => stimulated |= x.GetStimulated(info));
            if (stimulated)
            {
                if (!stimulatedTargets.Contains(target))
                    stimulatedTargets.Add(target);
                if (delegteOnStimulating != null)
                    delegteOnStimulating(target);
            }
        }
    }

    StimulationInfo CreateInfo()
    {
        StimulationInfo info = new StimulationInfo(stimulationType, this);
        info.priority = priority;
        info.elemenType = element;
        info.showFx = showFx;
        return info;
    }

    void OnDrawGizmos()
    {
        if (showGizmos)
            Gizmos.DrawWireSphere(transform.position, broadcastStimulateRadius);
    }
}

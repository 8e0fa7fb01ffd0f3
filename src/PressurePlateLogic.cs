/*
 * Momentary pressure plate: a collider on a valid layer presses it and fires OnTriggered, which
 * can be delayed. The plate stays pressed for at least triggerInterval seconds and for as long as
 * anything stands on it. One coroutine owns the press-and-release cycle, while objectsOnPlate and
 * countedColliders track occupants. triggerCount caps presses when maxTriggerCount is non-negative
 * and picks the material shown after release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PressurePlateLogic : MonoBehaviour
{
    public float triggerInterval;

    /// <summary>
    /// A negative value means unlimited presses; a triggerDelay at or below zero fires OnTriggered
    /// immediately.
    /// </summary>
    public int maxTriggerCount = -1;
    public float triggerDelay = -1f;
    private int triggerCount = 0;

    public Transform model;
    public MeshRenderer modelRenderer;

    public Transform UntriggeredState;
    public Transform TriggeredState;
    public Material UntriggeredMaterial,TriggeredMaterial,MaximumTriggerMaterial;

    public AudioClip sfx_pressed, sfx_unpressed;

    public LayerMask validTriggerLayers;
    public UnityEvent OnTriggered;
    int objectsOnPlate = 0;
    /// <summary>
    /// The set stops repeated enter or exit messages for one collider from counting it twice.
    /// </summary>
    private HashSet<Collider> countedColliders = new HashSet<Collider>();

    private bool coroutineRunning = false;
    private bool disabled = false;
    private void OnEnable()
    {
        // Occupancy is reset but triggerCount is kept, so a used-up plate stays used up after
        // re-enabling.
        coroutineRunning = false;
        objectsOnPlate = 0;
        countedColliders.Clear();
        setPlateToUntriggered();
    }
    private void OnDisable()
    {
        coroutineRunning = false;
        objectsOnPlate = 0;
        countedColliders.Clear();
        setPlateToUntriggered();
    }
    void OnTriggerEnter(Collider other)
    {
        if (disabled)
        {
            return;
        }
        if (maxTriggerCount < 0 || triggerCount < maxTriggerCount)
        {
            if (CustomMethods.HasLayer(other.gameObject, validTriggerLayers))
            {

                if (countedColliders.Add(other))
                {
                    objectsOnPlate++;
                }
                // A second object arriving mid-press only raises the count; the running cycle
                // already waits for it to leave.
                if (!coroutineRunning)
                {
                    StartCoroutine(animationCoroutine());
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Exit ignores disabled, so objects leaving a disabled plate still drop out of the count.
        if (CustomMethods.HasLayer(other.gameObject, validTriggerLayers))
        {
            if (countedColliders.Remove(other))
            {
                objectsOnPlate--;
            }
        }
    }

    IEnumerator animationCoroutine()
    {
        coroutineRunning = true;
        float timer = 0f;
        model.transform.position = TriggeredState.transform.position;
        model.transform.rotation = TriggeredState.transform.rotation;
        modelRenderer.material = TriggeredMaterial;
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_pressed);
        invokeTrigger();
        triggerCount++;
        // Example: with triggerInterval 1 and a box left on for 3 s, the plate releases at about 3
        // s; with nothing left on, it releases at 1 s.
        while (timer < triggerInterval || objectsOnPlate > 0)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        setPlateToUntriggered();
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_unpressed);
        coroutineRunning = false;
    }

    public void invokeTrigger()
    {
        if(triggerDelay > 0f)
        {
            StartCoroutine(delayInvoke());
        }
        else
        {
            OnTriggered.Invoke();
        }
    }

    IEnumerator delayInvoke()
    {
        float timer = triggerDelay;
        while(timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        OnTriggered.Invoke();
    }

    public void disablePlate()
    {
        disabled = true;
        modelRenderer.material = MaximumTriggerMaterial;
    }
    public void enablePlate()
    {
        disabled = false;
        setPlateToUntriggered();
    }

    private void setPlateToUntriggered()
    {
        model.transform.position = UntriggeredState.transform.position;
        model.transform.rotation = UntriggeredState.transform.rotation;
        // Example: with maxTriggerCount 1, the first press sets triggerCount to 1, so release
        // shows MaximumTriggerMaterial and OnTriggerEnter rejects later presses.
        if (triggerCount < maxTriggerCount || maxTriggerCount < 0)
        {
            modelRenderer.material = UntriggeredMaterial;
        }
        else
        {
            modelRenderer.material = MaximumTriggerMaterial;
        }
    }
}

/*
 * Toggle plate: each entry by a collider on a valid layer flips it between triggered and
 * untriggered. It fires OnTriggered or OnUntriggered and updates the model and optional indicator
 * materials. The flag disabled is the short lockout used by the triggerInterval and activation
 * coroutines, while plateDisabled records a lasting disablePlate call. playActiveEffectAndToggle
 * plays an effect, blocks input for activation_duration seconds, then toggles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class PressureToggleLogic : MonoBehaviour
{
    public float triggerInterval;

    public bool canBeUntriggered = true; // If this trigger can be untriggered by re-walking on plate after trigger
    public bool startTriggered;

    public Transform model;
    public MeshRenderer modelRenderer;
    public MeshRenderer indicatorRenderer;
    public Material UntriggeredMaterial, TriggeredMaterial, DisabledMaterial;

    public AudioClip sfx_toggled;

    public LayerMask validTriggerLayers;
    public UnityEvent OnTriggered;
    public UnityEvent OnUntriggered;

    [Header("Group Activation Effect")]
    public float activation_duration = 2f;
    public ParticleSystem activation_fx;

    private Coroutine activation_coroutine;

    private bool disabled = false;
    private bool plateDisabled = false;
    private bool isTriggered = false;
    /// <summary>
    /// The setter changes only the flag, not the materials; togglePlate and the two state setters
    /// keep both in step.
    /// </summary>
    public bool IsTriggered
    {
        get
        {
            return isTriggered;
        }
        set
        {
            isTriggered = value;
        }
    }
    private void OnEnable()
    {
        // OnDisable always leaves the plate untriggered, so each re-enable starts from
        // startTriggered rather than the last state.
        if (startTriggered)
        {
            setPlateToTriggered();
        }
        else
        {
            setPlateToUntriggered();
        }
    }
    void OnDisable()
    {
        setPlateToUntriggered();
        // Only a disablePlate call outlives the lockout and activation coroutines stopped here.
        disabled = plateDisabled;
        activation_coroutine = null;
    }
    void OnTriggerEnter(Collider other)
    {
        if (disabled)
        {
            return;
        }
        if (CustomMethods.HasLayer(other.gameObject, validTriggerLayers))
        {
            togglePlate();
            // The toggle happens before the lockout starts, so the first entry counts and further
            // entries within triggerInterval seconds are ignored.
            if (triggerInterval > 0f)
            {
                StartCoroutine(triggerIntervalCoroutine());
            }
        }
    }

    public void togglePlate()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_toggled);
        if (isTriggered)
        {
            // With canBeUntriggered false, a triggered plate stays triggered, though the sound
            // above still plays on every entry.
            if (canBeUntriggered)
            {
                setPlateToUntriggered();
                OnUntriggered.Invoke();
            }
        }
        else
        {
            setPlateToTriggered();
            OnTriggered.Invoke();
        }
    }

    IEnumerator triggerIntervalCoroutine()
    {
        float timer = triggerInterval;
        disabled = true;
        // DisabledMaterial marks the lockout; when it ends, the material is restored from
        // isTriggered.
        modelRenderer.material = DisabledMaterial;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        disabled = false;
        if (isTriggered)
        {
            setPlateToTriggered();
        }
        else
        {
            setPlateToUntriggered();
        }
    }

    public void disablePlate()
    {
        // Stops any lockout or activation coroutine so neither can clear disabled later;
        // isTriggered is left unchanged.
        StopAllCoroutines();
        disabled = true;
        plateDisabled = true;
        modelRenderer.material = DisabledMaterial;
    }
    public void enablePlate()
    {
        StopAllCoroutines();
        disabled = false;
        plateDisabled = false;
        if (isTriggered)
        {
            setPlateToTriggered();
        }
        else
        {
            setPlateToUntriggered();
        }
    }
    private void setPlateToUntriggered()
    {
        isTriggered = false;
        modelRenderer.material = UntriggeredMaterial;
        if(indicatorRenderer != null)
        {
            indicatorRenderer.material = UntriggeredMaterial;
        }
    }

    private void setPlateToTriggered()
    {
        isTriggered = true;
        modelRenderer.material = TriggeredMaterial;
        if (indicatorRenderer != null)
        {
            indicatorRenderer.material = TriggeredMaterial;
        }
    }

    public void playActiveEffectAndToggle()
    {
        // A new call restarts the wait from zero instead of queuing a second toggle.
        if(activation_coroutine != null)
        {
            StopCoroutine(activation_coroutine);
        }
        activation_coroutine = StartCoroutine(playActiveEffectAndToggleCoroutine());
    }

    IEnumerator playActiveEffectAndToggleCoroutine()
    {
        disabled = true;
        if(activation_fx != null)
        {
            activation_fx.Play();
        }
        // WaitForSeconds uses scaled time, so the wait stretches with Time.timeScale.
        yield return new WaitForSeconds(activation_duration);
        disabled = false;
        togglePlate();
        activation_coroutine = null;
    }
}

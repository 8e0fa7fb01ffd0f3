/*
 * Drives a light fixture's two lights and its particle effect from the lighting preset for the
 * current time of day. While enabled, it listens for day-moment switches and stage starts. On a
 * switch it looks up the preset for the new moment in the global configuration and applies it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
public class PointLightSourceLogic : MonoBehaviour, ISwitchToMoment
{
    public Light coreLight;
    public Light edgeLight;
    protected ParticleSystem particleFX;

    protected LightingPreset currentLightingPreset;

    public static event System.Action<PointLightSourceLogic> OnPointLightTurnedOn;
    /// <summary>
    /// Reads and writes the shared static event, so assigning through any instance replaces the
    /// handlers for every PointLightSourceLogic.
    /// </summary>
    public System.Action<PointLightSourceLogic> delegateOnPointLightTurnedOn
    {
        get
        {
            return OnPointLightTurnedOn;
        }
        set
        {
            OnPointLightTurnedOn = value;
        }
    }

    protected virtual void OnEnable()
    {
        GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
        BattleController.OnStageStart += GameController_OnLevelStart;
    }

    protected virtual void OnDisable()
    {
        GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
        BattleController.OnStageStart -= GameController_OnLevelStart;
    }
    private void Awake()
    {
        // GetComponentInChildren also checks this object itself; a null result is allowed for in
        // PreviewLightingPreset.
        particleFX = GetComponentInChildren<ParticleSystem>();
    }
    public virtual void SwitchToMoment(DayMoment moment, bool instantly)
    {
        currentLightingPreset = Singleton<GlobalConfiguration>.Instance.lightingPresetPool.GetLightingPreset(moment);
        PreviewLightingPreset(currentLightingPreset);
    }

    public virtual void PreviewLightingPreset(LightingPreset lightPreset)
    {
        if (coreLight != null)
        {
            coreLight.enabled = lightPreset.pointLightData.enabled;
        }

        if (edgeLight != null)
        {
            edgeLight.enabled = lightPreset.pointLightData.enabled;
        }

        if (particleFX != null)
        {
            // Particles follow coreLight: they stop only when coreLight exists and is now off, so
            // with no coreLight assigned they play for every preset.
            if (coreLight != null && !coreLight.enabled)
            {
                particleFX.Stop();
            }
            else
            {
                particleFX.Play();
            }
        }
    }

    /// <summary>
    /// Empty here; subclasses override it to react to stage starts.
    /// </summary>
    protected virtual void GameController_OnLevelStart(int curLevel)
    {
    }
}

/*
 * Picks the skybox material for each day moment reported by GlobalDayTimeController. During hero
 * fever it instead flashes a copy of the current skybox through a list of tint colours. The two
 * event subscriptions last only while the component is enabled. While fever is on, moment switches
 * are ignored, and leaving fever asks the day-time controller to re-apply its current moment.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 管理游戏内天空相关的部分。
/// </summary>
public class SkyboxManager : MonoBehaviour, ISwitchToMoment
{
    /// <summary>
    /// Stays false until the first moment arrives, and that first call seeds lastDaymoment with the
    /// same moment.
    /// </summary>
    private bool initialized = false;

    public Material monringMat;
    public Material nightMat;
    public Material duskMat;
    public Material rainMat;
    public Material dayMat;

    /// <summary>
    /// A copy of the skybox taken on entering fever, so that tinting it leaves the assigned
    /// materials unchanged.
    /// </summary>
    private Material tempSkyboxMat;
    private Material prevSkyboxMat;

    private delegate void SwitchMomentMethod();
    private bool inFever = false;

    public float feverModeColorChangeInterval = 0.5f;
    private float feverModeLastChangeColorTime;
    public List<Color> feverModeColors = new List<Color> { Color.red, Color.yellow };

    private DayMoment lastDaymoment;
    private DayMoment currentDaymoment;


    /// <summary>
    /// Next index into feverModeColors; when it reaches Count it wraps to 0 and the list is
    /// reshuffled.
    /// </summary>
    private int feverModeColorId = 0;

    private SwitchMomentMethod mySwitchMomentMethod;

    private void OnEnable()
    {
        GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
        HeroFeverManager.OnEnterFever += HeroPowerUpManager_OnEnterFever;
    }

    private void OnDisable()
    {
        GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
        HeroFeverManager.OnEnterFever -= HeroPowerUpManager_OnEnterFever;
    }

    private void Update()
    {
        if (inFever)
        {
            // With interval 0.5 and the default list, the sky shows red, then yellow half a second
            // later, then the list is shuffled for the next pass.
            if (Time.time - feverModeLastChangeColorTime > feverModeColorChangeInterval)
            {
                feverModeLastChangeColorTime = Time.time;
                if (feverModeColorId >= feverModeColors.Count)
                {
                    feverModeColorId = 0;
                    feverModeColors.ShuffleList();
                }
                tempSkyboxMat.SetColor("_Tint", feverModeColors[feverModeColorId]);
                // The ambient sky light takes the same colour as the tint.
                RenderSettings.ambientSkyColor = feverModeColors[feverModeColorId];
                feverModeColorId++;
                RenderSettings.skybox = tempSkyboxMat;
            }

        }
    }

    public void SwitchToMoment(DayMoment moment, bool instantly)
    {
        // Fever keeps the skybox until it ends.
        if (inFever)
            return;

        // Re initialize
        if (!initialized)
        {
            lastDaymoment = moment;
            initialized = true;
        }
        else
            lastDaymoment = currentDaymoment;

        currentDaymoment = moment;

        switch (moment)
        {
            case DayMoment.morning:
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToMorning);
                break;
            case DayMoment.noon:
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToNoon);
                break;
            case DayMoment.dusk:
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToDusk);
                break;
            case DayMoment.night:
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToNight);
                break;
            case DayMoment.rainy:
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToRaining);
                break;
            default:
                // Moments not listed above fall back to the noon sky.
                mySwitchMomentMethod = new SwitchMomentMethod(SwitchToNoon);
                break;
        }

        mySwitchMomentMethod();
    }

    public void SwitchToMorning()
    {
        RenderSettings.skybox = monringMat;
    }

    public void SwitchToNoon()
    {
        RenderSettings.skybox = dayMat;
    }
    public void SwitchToDusk()
    {
        RenderSettings.skybox = duskMat;
    }

    public void SwitchToNight()
    {
        RenderSettings.skybox = nightMat;
    }

    public void SwitchToRaining()
    {
        RenderSettings.skybox = rainMat;
    }

    public void PreviewLightingPreset(LightingPreset preset)
    {
        SwitchToMoment(preset.dayMoment, true);
    }

    private void HeroPowerUpManager_OnEnterFever(bool enterFever)
    {
        inFever = enterFever;
        if (inFever)
        {
            // Whatever skybox is active when fever starts becomes the base for tinting.
            Material previousTempMat = tempSkyboxMat;
            tempSkyboxMat = new Material(RenderSettings.skybox);
            if (previousTempMat != null)
            {
                if (RenderSettings.skybox == previousTempMat)
                    RenderSettings.skybox = tempSkyboxMat;
                Destroy(previousTempMat);
            }
        }
        else
        {
            // inFever was cleared above, so a moment switch reaching this component is applied
            // again.
            Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(Singleton<GlobalDayTimeController>.Instance.currentDayMoment, true);
        }
    }
}

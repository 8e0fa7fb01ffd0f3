/*
 * Applies lighting presets to the ambient light, the fog and one directional light when the day
 * moment changes. While enabled it listens to GlobalDayTimeController. It takes the moment's
 * preset from the global pool and prefers the current stage's preset when there is one. It then
 * either sets everything at once or blends over a second. Both paths end in ExitTransferLighting,
 * and a thunder flash briefly raises intensity when no blend runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MainLightLogic : MonoBehaviour, ISwitchToMoment {
    
    LightingPreset currentLightingPreset;

    /// <summary>
    /// These hold the preset shown before the latest switch and its moment, the starting point of
    /// the blend to the new one. On the first switch they take the new preset itself.
    /// </summary>
    LightingPreset initLightingPreset;
    DayMoment initDayMoment;

    public DayMoment currentDaymoment;
    public Light mainDirectionalLight;

    float lightChangeTimer;
    float lightChangeTime = 1f;
    /// <summary>
    /// This is true only while a blend runs; PlayThunderCouroutine checks it so that a flash does
    /// not overwrite the blended intensity.
    /// </summary>
    bool isTransferingLighting;

    float lightIntensityBeforeThunder;

    Coroutine transferLightingCoroutine;

    private void OnEnable () {
        GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
    }

    private void OnDisable () {
        GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
    }

    public void SwitchToMoment(DayMoment moment, bool instantly) {
        // Without a battle there is no stage to read, so the switch is ignored and nothing
        // changes.
        if (SingleInstance<BattleController>.Instance == null) {
            return;
        }

        initLightingPreset = currentLightingPreset;
        initDayMoment = currentDaymoment;
        currentLightingPreset = Singleton<GlobalConfiguration>.Instance.lightingPresetPool.GetLightingPreset(moment);

        try {
            // Any failure reading the stage's pool, such as a missing stage or missing data, is
            // logged and the global preset is kept.
            var currentStageLighting = SingleInstance<BattleController>.Instance.CurrentStage.Data.lightingPresetPool.GetLightingPreset(moment);

            if (currentStageLighting != null) {
                currentLightingPreset = currentStageLighting;
            }
        } catch (System.Exception e) {
            Debug.LogError (e);
        }

        currentDaymoment = moment;

        // Only the first call finds no preset shown before, so it starts from the new one.
        if (initLightingPreset == null) {
            initLightingPreset = currentLightingPreset;
            initDayMoment = currentDaymoment;
        }

        if (instantly) {
            TransferLightInstantly (currentLightingPreset);
        } else {
            if (transferLightingCoroutine != null) {
                StopCoroutine (transferLightingCoroutine);
            }
            transferLightingCoroutine = StartCoroutine (TransferLighting ());
        }
    }
    
    IEnumerator TransferLighting() {
        isTransferingLighting = true;

        lightChangeTimer = lightChangeTime;

        // A light that will end enabled is switched on first so that the blend is visible; one
        // that ends disabled is left alone until ExitTransferLighting.
        if (currentLightingPreset != null && currentLightingPreset.directionalLightData.enabled) {
            mainDirectionalLight.enabled = true;
        }

        // The predicate runs once per frame and performs the blend itself, returning true only
        // once the timer has dropped below zero.
        yield return new WaitUntil (() => {
            if (lightChangeTimer < 0) {
                return true;
            }

            // Progress runs from 0 to 1: with lightChangeTime 1 and 0.25 s left, t = 0.75.
            float t = 1 - lightChangeTimer / lightChangeTime;
            
            // Ambient intensity jumps straight to the target. The colours blend from the previous
            // preset's colour times its intensity to the target colour times the target intensity.
            RenderSettings.ambientIntensity = currentLightingPreset.ambientLightData.ambientLightIntensity;
            float intensity = RenderSettings.ambientIntensity;

            RenderSettings.ambientSkyColor = Color.Lerp(initLightingPreset.ambientLightData.skyColor * initLightingPreset.ambientLightData.ambientLightIntensity, currentLightingPreset.ambientLightData.skyColor * intensity, t);
            RenderSettings.ambientEquatorColor = Color.Lerp(initLightingPreset.ambientLightData.equatorColor * initLightingPreset.ambientLightData.ambientLightIntensity, currentLightingPreset.ambientLightData.equatorColor * intensity, t);
            RenderSettings.ambientGroundColor = Color.Lerp(initLightingPreset.ambientLightData.groundColor * initLightingPreset.ambientLightData.ambientLightIntensity, currentLightingPreset.ambientLightData.groundColor * intensity, t);
            
            mainDirectionalLight.intensity = Mathf.Lerp(initLightingPreset.directionalLightData.intenstity, currentLightingPreset.directionalLightData.intenstity, t);
            mainDirectionalLight.transform.position = Vector3.Lerp(initLightingPreset.directionalLightData.position, currentLightingPreset.directionalLightData.position, t);
            mainDirectionalLight.transform.rotation = Quaternion.Lerp(Quaternion.Euler(initLightingPreset.directionalLightData.rotation), Quaternion.Euler(currentLightingPreset.directionalLightData.rotation), t);
            
            // Fog is not blended; it takes the target values on every frame.
            RenderSettings.fog = currentLightingPreset.fogData.enabled;
            RenderSettings.fogDensity = currentLightingPreset.fogData.density;
            RenderSettings.fogColor = currentLightingPreset.fogData.fogColor;
            RenderSettings.fogMode = currentLightingPreset.fogData.fogMode;
            
            // Unscaled time keeps the blend running while the game's time scale is zero or slowed.
            lightChangeTimer -= Time.unscaledDeltaTime;

            return false;
        });

        ExitTransferLighting (currentLightingPreset);
    }
    
    void TransferLightInstantly (LightingPreset lightPreset) {
        // Ambient
        RenderSettings.ambientIntensity = lightPreset.ambientLightData.ambientLightIntensity;
        float intensity = RenderSettings.ambientIntensity;
        RenderSettings.ambientSkyColor = lightPreset.ambientLightData.skyColor * intensity;
        RenderSettings.ambientEquatorColor = lightPreset.ambientLightData.equatorColor * intensity;
        RenderSettings.ambientGroundColor = lightPreset.ambientLightData.groundColor * intensity;
        // Directional
        mainDirectionalLight.intensity = lightPreset.directionalLightData.intenstity;
        mainDirectionalLight.renderMode = lightPreset.directionalLightData.renderMode;
        mainDirectionalLight.transform.position = lightPreset.directionalLightData.position;
        mainDirectionalLight.transform.rotation = Quaternion.Euler(lightPreset.directionalLightData.rotation);
        // Fog
        RenderSettings.fog = lightPreset.fogData.enabled;
        RenderSettings.fogDensity = lightPreset.fogData.density;
        RenderSettings.fogColor = lightPreset.fogData.fogColor;
        RenderSettings.fogMode = lightPreset.fogData.fogMode;

        ExitTransferLighting (lightPreset);
    }
    
    /// <summary>
    /// Both paths end here. This clears the blend flag and turns the light off if the preset
    /// disables it; otherwise it sets the mode, colour and intensity.
    /// </summary>
    void ExitTransferLighting (LightingPreset lightPreset) {
        isTransferingLighting = false;

        if (!lightPreset.directionalLightData.enabled) {
            mainDirectionalLight.enabled = false;
        } else {
            // Directional
            mainDirectionalLight.enabled = true;
            mainDirectionalLight.renderMode = lightPreset.directionalLightData.renderMode;
            mainDirectionalLight.color = lightPreset.directionalLightData.lightColor;
            mainDirectionalLight.intensity = lightPreset.directionalLightData.intenstity;
        }
        lightIntensityBeforeThunder = mainDirectionalLight.intensity;

        RenderSettings.ambientSkyColor = lightPreset.ambientLightData.skyColor * RenderSettings.ambientIntensity;
        RenderSettings.ambientEquatorColor = lightPreset.ambientLightData.equatorColor * RenderSettings.ambientIntensity;
        RenderSettings.ambientGroundColor = lightPreset.ambientLightData.groundColor * RenderSettings.ambientIntensity;
    }

    public void PreviewLightingPreset(LightingPreset lightPreset) {
        TransferLightInstantly (lightPreset);
    }

    public void PlayThunder () {
        StartCoroutine (PlayThunderCouroutine ());
    }

    IEnumerator PlayThunderCouroutine () {
        // Saves the current intensity and raises it to 3. Both this step and the restore are
        // skipped while a blend runs.
        if (!isTransferingLighting && mainDirectionalLight != null) {
            lightIntensityBeforeThunder = mainDirectionalLight.intensity;
            mainDirectionalLight.intensity = 3;
        }

        yield return new WaitForSeconds (0.05f);

        if (!isTransferingLighting && mainDirectionalLight != null) {
            mainDirectionalLight.intensity = lightIntensityBeforeThunder;
        }
    }
}

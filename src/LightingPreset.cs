/*
 * Plain serializable lighting data for one moment of the day; nothing here applies it, so code
 * that sets up the scene's lighting reads each nested block for the preset's dayMoment.
 */
using UnityEngine;

/// <summary>
/// The lighting of one moment of the day: ambient colours, the main directional light, fog and
/// whether point lights shine.
/// </summary>
[System.Serializable]
public class LightingPreset
{
    [System.Serializable]
    public class AmbientLightData
    {
        public float ambientLightIntensity = 1f;
        public Color skyColor = Color.white;
        public Color equatorColor = Color.gray;
        public Color groundColor = Color.gray;
    }

    [System.Serializable]
    public class DirectionalLightData
    {
        public bool enabled = true;
        public float intenstity = 1f;
        public Color lightColor = Color.white;
        public LightRenderMode renderMode;
        public Vector3 position;
        /// <summary>
        /// Euler angles.
        /// </summary>
        public Vector3 rotation;
    }

    [System.Serializable]
    public class FogData
    {
        public bool enabled;
        /// <summary>
        /// Density starts at 0, so an enabled fog needs a density set before an exponential mode
        /// shows any fog.
        /// </summary>
        public float density;
        public Color fogColor = Color.gray;
        /// <summary>
        /// The default exponential squared mode uses only density; this class holds no start or end
        /// distance for linear fog.
        /// </summary>
        public FogMode fogMode = FogMode.ExponentialSquared;
    }

    [System.Serializable]
    public class PointLightData
    {
        public bool enabled;
    }

    public DayMoment dayMoment;
    /// <summary>
    /// Every block is created with the preset, so code reading a fresh preset never meets a null
    /// block.
    /// </summary>
    public AmbientLightData ambientLightData = new AmbientLightData();
    public DirectionalLightData directionalLightData = new DirectionalLightData();
    public FogData fogData = new FogData();
    public PointLightData pointLightData = new PointLightData();
}

using System;
using System.Collections.Generic;

/// <summary>
/// A lighting preset for each moment of the day.
/// </summary>
[Serializable]
public class LightingPresetPool
{
    [Serializable]
    public class MomentPreset
    {
        public DayMoment moment;
        public LightingPreset preset = new LightingPreset();
    }

    public List<MomentPreset> presets = new List<MomentPreset>();

    /// <summary>
    /// The moment's preset; null for a moment without one.
    /// </summary>
    public LightingPreset GetLightingPreset(DayMoment moment)
    {
        MomentPreset entry = presets.Find(p => p.moment == moment);
        return entry != null ? entry.preset : null;
    }
}

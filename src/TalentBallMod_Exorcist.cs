/*
 * Two talents that read a purification duration (default 10) and a required hit count (default 15)
 * from param_1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Exorcist_SealingPurification : TalentBallMod {

	/// <summary>
	/// Both values are static, so building either talent overwrites its value for every instance
	/// and every reader.
	/// </summary>
	public static float duration = 10;
	
    public TalentBallMod_Exorcist_SealingPurification(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration))
        {
            duration = 10;
        }
    }
}

public class TalentBallMod_Exorcist_ChargingPurification : TalentBallMod {

	public static int hitsRequired = 15;
    public TalentBallMod_Exorcist_ChargingPurification(Talent.SerializedData _data)
    {
        data = _data;
        if (!int.TryParse(data.param_1, out hitsRequired))
        {
            hitsRequired = 15;
        }
    }
}

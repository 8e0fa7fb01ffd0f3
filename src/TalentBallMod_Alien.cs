/*
 * Two talents that each read one number from param_1: a lift chance (default 0.5) and a gravity
 * field size (default 2).
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentBallMod_Alien_WhatIsGravity : TalentBallMod {
	public float liftChance = 0.5f;

    public TalentBallMod_Alien_WhatIsGravity(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out liftChance))
        {
           liftChance = 0.5f;
        }
    }
}
public class TalentBallMod_Alien_GravityField : TalentBallMod {
	/// <summary>
	/// The size is static, so the most recently built talent's size applies to every instance.
	/// </summary>
	public static float fieldSize = 2;

    public TalentBallMod_Alien_GravityField(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fieldSize))
        {
            fieldSize = 2;
        }
    }
}

/*
 * Sets a material's emissive strength and brightness to the night values at night, and restores
 * the values captured in Init for every other moment; Init must run first because it caches both
 * property IDs and the baselines.
 */
using UnityEngine;
using System;

[Serializable]
public class DayMomentToonShaderPropertyAdapter {
	//night emissive strength
	public Material mat;
	public float emissiveStrength = 1;
	public float argumentStrength;

	int emissiveStrengthID;
	int brightnessID;
	float initEmissiveStrength;
	float initBrightness;

	public void Init(){
		emissiveStrengthID = Shader.PropertyToID ("_EmissiveStrength");
		brightnessID = Shader.PropertyToID ("_Brightness");
		initEmissiveStrength = mat.GetFloat (emissiveStrengthID);
		initBrightness = mat.GetFloat (brightnessID);
	}

	public void ChangeSharedMaterial(DayMoment moment){
		if (moment == DayMoment.night) {
			mat.SetFloat (emissiveStrengthID, emissiveStrength);
			mat.SetFloat (brightnessID,argumentStrength);
		} else {
			ResetSharedMaterial ();
		}
	}

	public void ResetSharedMaterial(){
		mat.SetFloat (emissiveStrengthID, initEmissiveStrength);
		mat.SetFloat (brightnessID, initBrightness);
	}
}

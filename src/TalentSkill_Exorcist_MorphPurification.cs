/*
 * Stores the given serialized talent data and adds no behavior of its own.
 */
using UnityEngine;

public class TalentSkill_Exorcist_MorphPurification : TalentSkill
{
	public TalentSkill_Exorcist_MorphPurification(Talent.SerializedData _data)
	{
		data = _data;
	}
}

/*
 * Stores the given serialized talent data and adds no behavior of its own.
 */
using UnityEngine;

public class TalentSkill_Alien_GravityIsAbsolute : TalentSkill
{
	public TalentSkill_Alien_GravityIsAbsolute(Talent.SerializedData _data)
	{
		data = _data;
	}
}

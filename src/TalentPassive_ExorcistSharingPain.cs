/*
 * Stores its talent data and adds no behavior of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_ExorcistSharingPain : TalentPassive
{
    public TalentPassive_ExorcistSharingPain(Talent.SerializedData _data)
    {
        data = _data;
    }
}

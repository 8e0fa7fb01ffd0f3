using System;
using UnityEngine;

/// <summary>
/// The moment of the day the stage shows. Switching raises OnDaymomentSwitched, which the lights,
/// skybox and halos follow (instantly, or by their own fade).
/// </summary>
public class GlobalDayTimeController : Singleton<GlobalDayTimeController>
{
    public static event Action<DayMoment, bool> OnDaymomentSwitched;

    public DayMoment currentDayMoment = DayMoment.noon;
    /// <summary>
    /// The moment a stage starts with.
    /// </summary>
    public DayMoment initDayMoment = DayMoment.noon;

    protected GlobalDayTimeController() { }

    public void SetInitDayMoment(DayMoment moment)
    {
        initDayMoment = moment;
    }

    public void SwitchToMoment(DayMoment moment, bool instantly)
    {
        currentDayMoment = moment;
        if (OnDaymomentSwitched != null)
        {
            OnDaymomentSwitched(moment, instantly);
        }
    }
}

/*
 * Turns this object's Halo component on at night and off at other times of day, each time a
 * day-moment switch is raised. The Halo is found by its type name and its enabled property is set
 * through reflection.
 */
using UnityEngine;
using System.Reflection;

public class DayMomentHaloAdapter : MonoBehaviour
{
  Component halo;

  void Awake()
  {
    halo = GetComponent("Halo");
  }

  void OnEnable()
  {
    GlobalDayTimeController.OnDaymomentSwitched += HandleOnDaymomentSwitchBegin;
  }

  void OnDisable()
  {
    GlobalDayTimeController.OnDaymomentSwitched -= HandleOnDaymomentSwitchBegin;
  }

  void HandleOnDaymomentSwitchBegin(DayMoment moment, bool instantly)
  {
    // Reads the main light's current moment rather than the moment argument passed with the event.
    if (SingleInstance<BattleController>.Instance.mainLight.currentDaymoment == DayMoment.night)
    {
      halo.GetType().GetProperty("enabled").SetValue(halo, true, null);
    }
    else
    {
      halo.GetType().GetProperty("enabled").SetValue(halo, false, null);
    }
  }
}

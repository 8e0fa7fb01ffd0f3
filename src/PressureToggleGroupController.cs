/*
 * Fires OnAllPlatesActivated when every toggle plate in the group reports IsTriggered, optionally
 * locking all of them with disablePlate first.
 */
using UnityEngine;
using UnityEngine.Events;

public class PressureToggleGroupController : MonoBehaviour
{
    public PressureToggleLogic[] pressureToggleGroup;
    public bool disablePlatesAfterActivation;
    public UnityEvent OnAllPlatesActivated;

    public void checkPlates()
    {
        // Returns at the first untriggered plate; an empty group passes straight through and fires
        // the event.
        foreach(PressureToggleLogic ptl in pressureToggleGroup)
        {
            if (!ptl.IsTriggered)
            {
                return;
            }
        }
        if (disablePlatesAfterActivation)
        {
            foreach(PressureToggleLogic ptl in pressureToggleGroup)
            {
                ptl.disablePlate();
            }
        }
        OnAllPlatesActivated.Invoke();
    }
}

/*
 * Flips an on/off state once every triggerThreshold calls to Toggle: with 3, only each third call
 * flips it. Each flip raises OnTurnOn or OnTurnOff, then OnToggleSwitch, and with triggerOnce the
 * component destroys itself after its first flip.
 */
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SwitchableLogic : MonoBehaviour, IControlableBySwitch {
    public bool isTurnedOn = false;
    public int triggerThreshold = 1;
    public bool triggerOnce = false;

    private int currentToggleCount = 0;

    public UnityEvent OnTurnOn;
    public UnityEvent OnTurnOff;
    public UnityEvent OnToggleSwitch;

    public void Toggle() {
        currentToggleCount++;
        // A threshold of 1 or less flips on every call.
        if (currentToggleCount >= triggerThreshold) {
            currentToggleCount = 0;
            isTurnedOn = !isTurnedOn;

            if (isTurnedOn) {
                OnTurnOn.Invoke();
            } else {
                OnTurnOff.Invoke();
            }

            OnToggleSwitch.Invoke();

            if (triggerOnce) {
                Destroy(this);
            }
        }
    }
}

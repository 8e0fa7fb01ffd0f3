/*
 * Repeat button: while it is pressed and interactable, it fires tickEvent after the hold delay and
 * then at ever shorter intervals, down to a floor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_ButtonHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {

    bool isDown = false;
    float downTime = 0;
    float ticker = 0;
    float tickerTime = 0;

    public float minHoldTime;
    public float startTickTime;
    public float minTickTime;
    [Range(0,1)]
    public float tickReductionMultiplier = 0.9f;

    public UnityEvent tickEvent;

    public bool interactable = true;

    public void OnEnable() {

    }
    public void OnDisable(){
        // Clears the press so a disabled button doesn't go on repeating when it is enabled again.
        isDown = false;
    }

    public void OnPointerDown(PointerEventData eventData){
        isDown = true;
        downTime = Time.realtimeSinceStartup;
        tickerTime = startTickTime;
        ticker = startTickTime;
    }
    public void OnPointerUp(PointerEventData eventData){
        isDown = false;
    }
    public void OnPointerExit(PointerEventData eventData){
        isDown = false;
    }

    public void setInteractable(bool toggle){
        interactable = toggle;
    }

    void Update () {
        if(!isDown || !interactable) return;

        // The hold delay uses real time, while the tick countdown uses scaled frame time.
        if(Time.realtimeSinceStartup - downTime > minHoldTime){
            if(ticker < 0){
                // Each firing shortens the next interval. With startTickTime 0.5 and a multiplier
                // of 0.9, the first tick comes 0.5 after the delay, then gaps of 0.45, 0.405 and
                // so on, until minTickTime.
                tickerTime *= tickReductionMultiplier;
                if(tickerTime < minTickTime) tickerTime = minTickTime;
                ticker = tickerTime;

                tickEvent.Invoke();
            } else {
                ticker -= Time.deltaTime;
            }
        }
    }
}

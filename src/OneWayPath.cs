/*
 * Lets a ball through a door from one side: a ball entering the back trigger hides the front_door
 * child for openDoorTime seconds, and then the door returns.
 */
using UnityEngine;

public class OneWayPath : MonoBehaviour {

    Collider frontDoor;

    bool isOpen;
    float openDoorTimer;
    float openDoorTime = 0.7f;

    // Use this for initialization
    void Start () {
        frontDoor = transform.Find ("front_door").GetComponent<Collider> ();
    }

    // Update is called once per frame
    void Update () {
        if (isOpen) {
            // The timer counts down while positive, and the door closes on the first frame it
            // drops below zero, about 0.7 s after the last entry.
            if (openDoorTimer > 0) {
                openDoorTimer -= Time.deltaTime;
            } else if (openDoorTimer < 0) {
                openDoorTimer = 0;
                CloseDoor ();
            }
        }
    }

    void OpenDoor () {
        if (isOpen) {
            // Open time should be reset
        } else {
            isOpen = true;
        }
        frontDoor.gameObject.SetActive (false);
        // A re-entry while the door is open restarts the full countdown.
        openDoorTimer = openDoorTime;
    }

    void CloseDoor () {
        isOpen = false;
        frontDoor.gameObject.SetActive (true);
    }

    public void OnBallEnterFromBack (GameObject ball) {
        OpenDoor ();
    }
}

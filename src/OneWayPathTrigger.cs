/*
 * Forwards ball trigger entries to the OneWayPath on its parent. That component must be there,
 * since Start reads it only once.
 */
using UnityEngine;

public class OneWayPathTrigger : MonoBehaviour {
    OneWayPath oneWayPath;

    // Use this for initialization
    void Start () {
        oneWayPath = transform.parent.GetComponent<OneWayPath> ();
    }

    private void OnTriggerEnter (Collider other) {
        if (other.gameObject.HasLayer (GlobalSettings.ballLayer)) {
            oneWayPath.OnBallEnterFromBack (other.gameObject);
        }
    }
}

/*
 * Makes an image pulse by scaling it around 1 with a sine wave every frame; it starts on enable
 * when startAsPulsing is set and stops on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
public class UI_Pulse : MonoBehaviour {
    Image myImage;

    [Range(0, 10)]
    public float pulseRate = 6;
    [Range (0, 1)]
    public float pulseMagnitude = 0.1f;

    public bool startAsPulsing = true;

    private void OnEnable () {
        myImage = GetComponent<Image>();
        if (startAsPulsing) {
            StartCoroutine(pulse());
        }
    }

    private void OnDisable () {
        stopPulsing();
    }

    public void startPulsing () {
        StartCoroutine(pulse());
    }

    public void stopPulsing () {
        StopAllCoroutines();
    }

    public IEnumerator pulse () {
        float counter = 0;
        while (true) {
            // The scale is 1 + sin(time × pulseRate) × pulseMagnitude; with a rate of 6 and a
            // magnitude of 0.1, it swings between 0.9 and 1.1 about once a second.
            myImage.transform.localScale = (Vector3.one + Vector3.one * Mathf.Sin(counter * pulseRate) * pulseMagnitude);
            counter += Time.deltaTime;
            yield return null;
        }
    }

}

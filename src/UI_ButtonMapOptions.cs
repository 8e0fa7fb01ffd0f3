/*
 * Menu for switching map difficulty: it shows or hides the option buttons and eases the scene fog
 * toward the colour and distances set for normal, hard or master mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_ButtonMapOptions : MonoBehaviour {

    public GameObject[] buttons;

    public float transitionSpeed;
    public float transitionTime;


    [Header("Normal Mode Fog Settings")]
    public Color nModeColor;
    public float nModeStartDistance;
    public float nModeEndDistance;

    [Header("Hard Mode Fog Settings")]
    public Color hModeColor;
    public float hModeStartDistance;
    public float hModeEndDistance;

    [Header("Master Mode Fog Settings")]
    public Color mModeColor;
    public float mModeStartDistance;
    public float mModeEndDistance;


	public void toggle(){
        foreach(GameObject go in buttons){
            // Flips each button on its own, so buttons that are out of step stay out of step.
            go.SetActive(!go.activeSelf);
        }
	}

    public void open(){
		foreach (GameObject go in buttons) {
			go.SetActive(true);
		}
    }

    public void close(){
		foreach (GameObject go in buttons) {
			go.SetActive(false);
		}
    }


    public void setNormalMode(){
        // Stopping first keeps only one fog transition running, so an earlier choice can't fight a
        // later one.
        StopAllCoroutines();
        StartCoroutine(setFog(nModeColor, nModeStartDistance, nModeEndDistance));
    }

    public void setHardMode(){
        StopAllCoroutines();
		StartCoroutine(setFog(hModeColor, hModeStartDistance, hModeEndDistance));
    }

    public void setMasterMode(){
        StopAllCoroutines();
		StartCoroutine(setFog(mModeColor, mModeStartDistance, mModeEndDistance));
    }

    IEnumerator setFog(Color fogColor, float startDist, float endDist){
        float tTime = transitionTime;

        while(tTime > 0){
            // Each frame moves a fraction of the remaining gap, so values approach the target
            // without reaching it exactly. At 60 frames per second, with speed 2 and a one-second
            // transition, about 87 percent of the gap is closed.
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, fogColor, Time.deltaTime * transitionSpeed);
            RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, startDist, Time.deltaTime * transitionSpeed);
            RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, endDist, Time.deltaTime * transitionSpeed);

            tTime -= Time.deltaTime;
            yield return null;
        }
    }

}

/*
 * Disables itself in Awake when the global graphic quality ranks below minQuality.
 */
using UnityEngine;

public class QualityAdapter : MonoBehaviour {
	public GlobalGameController.GraphicQuality minQuality;

    void Awake()
    {
        if(GlobalGameController.graphicQuality < minQuality)
        {
            this.enabled = false;
            return;
        }
    }
}

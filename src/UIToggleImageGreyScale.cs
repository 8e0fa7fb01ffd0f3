/*
 * Drives a "_GreyScale" shader float on the Image of this object or, when there is no Image, on
 * its TextMeshProUGUI. Initialization runs once, from Awake or from the first SetGreyScale call.
 * It swaps in a private copy of the material, so changing the value does not touch other graphics
 * sharing the original.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIToggleImageGreyScale : MonoBehaviour {
    protected Material matCopy;
    protected Image image;
    protected TextMeshProUGUI tmpText;
    private int hash_GreyScale;

    private bool initialized = false;


	// Use this for initialization
	void Awake () {
        Initialize();
	}

    public void SetGreyScale(float value)
    {
        // Calling Initialize here covers a SetGreyScale call that arrives before Awake has run,
        // such as on an object that has not been activated yet.
        Initialize();
        if (image != null)
        {
            image.material.SetFloat(hash_GreyScale, value);
            // Turning the component off and on again makes the graphic refresh, so the new
            // material value shows at once.
            image.enabled = false;
            image.enabled = true;
        }
        else if (tmpText != null)
        {
            tmpText.fontMaterial.SetFloat(hash_GreyScale, value);
            tmpText.enabled = false;
            tmpText.enabled = true;
        }
    }

    private void Initialize()
    {
        if (!initialized)
        {
            initialized = true;
            image = GetComponent<Image>();
            // Text is looked up only when no Image exists, so an Image takes priority if both are
            // present.
            if (image == null)
            {
                tmpText = GetComponent<TextMeshProUGUI>();
            }
            if (image != null)
            {
                matCopy = GameObject.Instantiate(image.material);
                image.material = matCopy;
            }
            else if (tmpText != null)
            {
                matCopy = GameObject.Instantiate(tmpText.fontMaterial);
                tmpText.fontMaterial = matCopy;
            }
            hash_GreyScale = Shader.PropertyToID("_GreyScale");
        }
    }

    private void OnDestroy()
    {
        if (matCopy != null)
        {
            Destroy(matCopy);
            matCopy = null;
        }
    }


}

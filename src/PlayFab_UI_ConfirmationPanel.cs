/*
 * Holds a panel's item name, description and image, and hides the panel when closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayFab_UI_ConfirmationPanel : MonoBehaviour
{
    public Text itemName;
    public Text itemDescription;
    public UnityEngine.UI.Image itemImage;

    public void closePanel()
    {
        gameObject.SetActive(false);
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map's tooltip box: one tooltip at a time, placed where it was asked for.
/// </summary>
public class UI_TooltipController : MonoBehaviour
{
    public GameObject tooltipBox;
    public Text tooltipText;

    public void showTooltip(string text, Vector3 position)
    {
        tooltipText.text = text;
        tooltipBox.transform.position = position;
        tooltipBox.SetActive(true);
    }

    public void closeAllTooltips()
    {
        tooltipBox.SetActive(false);
    }
}

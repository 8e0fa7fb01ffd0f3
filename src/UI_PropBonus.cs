/*
 * Shows an upgrade's name as colored text and hands its detailed description to the tooltip
 * handler on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropBonus : MonoBehaviour {

    public TextMeshProUGUI text;

    public void setText(string name, string desc, string detailedDesc) {
        text.text = name;
        GetComponent<UI_TooltipHandler>().tooltipText = detailedDesc;
    }

    public void setColor(Color c) {
        text.color = c;
    }
}

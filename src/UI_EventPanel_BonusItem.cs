/*
 * Holds the text and image of one bonus row.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel_BonusItem : MonoBehaviour {

    public Text textItem;
    public Image imageItem;
}

using UnityEngine;

/// <summary>
/// Brings the map's top panel (the player's currencies) in front of an open panel, and puts it
/// back where it was.
/// </summary>
public class UI_TopPanelToggler : MonoBehaviour
{
    public Transform topPanel;

    private int normalSiblingIndex = -1;

    public void bringToFront()
    {
        if (normalSiblingIndex < 0)
        {
            normalSiblingIndex = topPanel.GetSiblingIndex();
        }
        topPanel.SetAsLastSibling();
    }

    public void returnToNormal()
    {
        if (normalSiblingIndex >= 0)
        {
            topPanel.SetSiblingIndex(normalSiblingIndex);
            normalSiblingIndex = -1;
        }
    }
}

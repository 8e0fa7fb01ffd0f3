using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of the map's bottom bar, greyed while it cannot be used (before its tutorial).
/// </summary>
public class UI_ArkPanelButton : MonoBehaviour
{
    public Button button;

    public void setButtonInteractable()
    {
        SetInteractable(true);
    }

    public void setButtonUninteractable()
    {
        SetInteractable(false);
    }

    void SetInteractable(bool interactable)
    {
        button.interactable = interactable;
        foreach (UIToggleImageGreyScale greyScale in button.GetComponentsInChildren<UIToggleImageGreyScale>())
        {
            greyScale.SetGreyScale(interactable ? 0f : 1f);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The details of a researched prop of the laboratory: its name and description.
/// </summary>
public class UI_PropInfoPanel : MonoBehaviour
{
    public GameObject panel;
    public Text nameText;
    public Text descriptionText;

    public void Show()
    {
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }

    public void initProp(ResearchData research)
    {
        nameText.text = research.getName();
        descriptionText.text = research.getDescription();
    }
}

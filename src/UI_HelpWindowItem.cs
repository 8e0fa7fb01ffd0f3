using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of a help window telling where to get something; pressing it raises
/// OnHelpWindowItemClicked, and the open panels make way for where it leads.
/// </summary>
public class UI_HelpWindowItem : MonoBehaviour
{
    public static event Action OnHelpWindowItemClicked;

    public Button button;

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void Press()
    {
        if (OnHelpWindowItemClicked != null)
        {
            OnHelpWindowItemClicked();
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle button that calls the ball back; pressing it raises OnReloadButtonClicked.
/// forceHidden hides it, for tutorials.
/// </summary>
public class BattleButtonReload : MonoBehaviour
{
    public static event Action OnReloadButtonClicked;

    public Button button;
    private bool hidden;

    public bool forceHidden
    {
        get { return hidden; }
        set
        {
            hidden = value;
            button.gameObject.SetActive(!value);
        }
    }

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void Press()
    {
        if (!hidden && OnReloadButtonClicked != null)
        {
            OnReloadButtonClicked();
        }
    }
}

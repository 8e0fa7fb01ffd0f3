using UnityEngine;

/// <summary>
/// Base of the map's panels: background and foreground are shown and hidden together, and a
/// shown panel sits on the stack of UI_PanelController until it is hidden. A panel made with
/// new only stands for a panel of its type on that stack.
/// </summary>
public class UI_Panel : MonoBehaviour
{
    public enum panelType
    {
        gachaRewardPanel,
        skillCardPanel,
        skillDescriptionPanel,
        uilog,
        prebattle
    }

    public GameObject background;
    public GameObject foreground;
    public panelType myType;
    public Animator myAnimator;

    public UI_Panel()
    {
    }

    public UI_Panel(panelType type)
    {
        myType = type;
    }

    public virtual void showPanel()
    {
        if (background != null)
        {
            background.SetActive(true);
        }
        foreground.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(this);
    }

    public virtual void hidePanel()
    {
        if (background != null)
        {
            background.SetActive(false);
        }
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(this);
    }
}

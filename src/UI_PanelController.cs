using System.Collections.Generic;

/// <summary>
/// Keeps the open panels in the order they were opened; the last one is on top.
/// </summary>
public class UI_PanelController : SingleInstance<UI_PanelController>
{
    public readonly List<UI_Panel> panelStack = new List<UI_Panel>();

    public void addPanelToStack(UI_Panel panel)
    {
        // A panel shown again while open stays once on the stack, moved to the top.
        panelStack.Remove(panel);
        panelStack.Add(panel);
    }

    /// <summary>
    /// Takes the panel off the stack; nothing happens when it is not on it.
    /// </summary>
    public void removePanelFromStack(UI_Panel panel)
    {
        panelStack.Remove(panel);
    }

    /// <summary>
    /// Takes the topmost panel of the type off the stack.
    /// </summary>
    public void removePanelFromStack(UI_Panel.panelType type)
    {
        int i = panelStack.FindLastIndex(p => p.myType == type);
        if (i >= 0)
        {
            panelStack.RemoveAt(i);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells where to get an item (a hero stone, a ticket): its icon, name and description. It
/// closes when one of its help entries is pressed.
/// </summary>
public class UI_HelpWindowPanel : UI_Panel
{
    public Image itemIcon;
    public Text itemName;
    public Text itemDescription;

    void OnEnable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked += HandleOnHelpWindowItemClicked;
    }

    void OnDisable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked -= HandleOnHelpWindowItemClicked;
    }

    public void Init(ZombieRollerz.Item item)
    {
        itemIcon.sprite = item.GetIconSprite();
        itemName.text = item.GetDisplayName();
        itemDescription.text = item.GetDescription;
        showPanel();
    }

    void HandleOnHelpWindowItemClicked()
    {
        if (foreground.activeSelf)
        {
            hidePanel();
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells how a hero wins solo badges. Pressing its help entry records that the player chose to
/// play solo with CurrentHero (didPressHelpWindowItem), which the prebattle panel then applies.
/// </summary>
public class UI_HelpBadgeWindowPanel : UI_Panel
{
    public Image heroIcon;

    public Hero CurrentHero;
    public bool didPressHelpWindowItem;

    void OnEnable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked += HandleOnHelpWindowItemClicked;
    }

    void OnDisable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked -= HandleOnHelpWindowItemClicked;
    }

    public void Init(Hero hero)
    {
        CurrentHero = hero;
        heroIcon.sprite = hero.SoloBadgeIcon;
        showPanel();
    }

    void HandleOnHelpWindowItemClicked()
    {
        if (foreground.activeSelf)
        {
            didPressHelpWindowItem = true;
            hidePanel();
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Chooses a power-up for a hero of the deck; choosing one gives it to the hero's button, raises OnPowerupReplaced with the
/// hero's button and the power-up, and closes the panel.
/// </summary>
public class UI_PowerupSelectionPanel : UI_Panel
{
    public static event Action<UI_Ark_HeroButton, PowerupMetaData> OnPowerupReplaced;

    public UI_Ark_HeroButton heroButton;

    public void Open(UI_Ark_HeroButton button)
    {
        heroButton = button;
        showPanel();
    }

    public void Select(PowerupMetaData powerup)
    {
        heroButton.setPowerup(powerup);
        if (OnPowerupReplaced != null)
        {
            OnPowerupReplaced(heroButton, powerup);
        }
        hidePanel();
    }
}

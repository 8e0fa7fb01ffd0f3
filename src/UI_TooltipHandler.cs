using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows tooltipText in the map's tooltip box when its object is pressed, if canTriggerByPress.
/// </summary>
public class UI_TooltipHandler : MonoBehaviour, IPointerClickHandler
{
    public string tooltipText;
    public bool canTriggerByPress = true;

    /// <summary>
    /// The tooltip of a hero offered in a bundle: its name, and a note when the player owns it.
    /// </summary>
    public void setHeroTooltip(Dictionary<string, string> bundleData, int heroID)
    {
        tooltipText = Singleton<HeroPool>.Instance.GetHero(heroID).Name;
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(heroID))
        {
            tooltipText += "\n" + Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_hero;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (canTriggerByPress && !string.IsNullOrEmpty(tooltipText))
        {
            SingleInstance<MapCanvas>.Instance.TooltipController.showTooltip(tooltipText, transform.position);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the player the survival and weekly tickets they hold after the daily login; closing it
/// lets the bundle promotion panel check its conditions.
/// </summary>
public class UI_TicketDeliveryPanel : UI_Panel
{
    public Text survivalTicketText;
    public Text weeklyTicketText;

    public void initPanel()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        survivalTicketText.text = player.getFromBank(ItemType.survivalTicket).ToString();
        weeklyTicketText.text = player.getFromBank(ItemType.weeklyTicket).ToString();
    }

    public override void hidePanel()
    {
        base.hidePanel();
        SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.checkConditions();
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offered when the player lacks currency for a price: it tells how much of the currency is
/// missing (GC gold, GM gems, ...).
/// </summary>
public class UI_QuickbuyPanel : UI_Panel
{
    public Text missingText;
    public Image currencyImage;

    public void showPanel(string code, int price)
    {
        ItemType type = Singleton<PlayFabManager>.Instance.cCodeToCurrency(code);
        missingText.text = Mathf.Max(0, price - Singleton<GlobalGameController>.Instance.CurrentPlayer.getFromBank(type)).ToString();
        currencyImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(code);
        showPanel();
    }
}

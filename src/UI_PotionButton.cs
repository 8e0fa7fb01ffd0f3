using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

/// <summary>
/// An XP potion button of the hero panel: the potion's icon and how many the player holds;
/// pressing it gives one to the hero shown.
/// </summary>
public class UI_PotionButton : MonoBehaviour
{
    public Image icon;
    public Text amountText;
    public Button button;

    private XpPotion potion;

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void setPotion(XpPotion _potion)
    {
        potion = _potion;
        icon.sprite = potion.GetIconSprite();
        updateAmount();
    }

    public void updateAmount()
    {
        ItemMetaData held = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(i => i.id == potion.ItemId);
        int amount = held == null ? 0 : held.amount;
        amountText.text = amount.ToString();
        button.interactable = amount > 0;
    }

    void Press()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnXPButtonPressed(this, potion);
    }
}

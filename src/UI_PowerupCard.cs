using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A power-up card of the laboratory: its genre's image and name and its slots, or an empty
/// place for a genre the player has no power-up of.
/// </summary>
public class UI_PowerupCard : MonoBehaviour
{
    public Image genreImage;
    public Text nameText;
    public Text slotsText;
    public GameObject upgradeMark;

    public PowerUpCard myCard;

    public void initPanel(PowerUpCard card, bool showUpgrade)
    {
        myCard = card;
        genreImage.enabled = true;
        genreImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreToButtonImage(card.genre);
        nameText.text = Singleton<PowerupPool>.Instance.getPowerup(card.genre).name;
        slotsText.text = card.slots.ToString();
        upgradeMark.SetActive(showUpgrade && card.canUpgrade);
    }

    public void initEmptyPanel()
    {
        myCard = null;
        genreImage.enabled = false;
        nameText.text = string.Empty;
        slotsText.text = string.Empty;
        upgradeMark.SetActive(false);
    }
}

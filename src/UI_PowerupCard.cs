using System.Collections.Generic;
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
    public Button button;

    public PowerUpCard myCard;

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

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

    /// <summary>
    /// Opens the power-up card panel on the first saved power-up of the card's genre; an empty card opens nothing.
    /// </summary>
    public void Press()
    {
        if (myCard == null)
            return;
        List<PowerupMetaData> saved = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData;
        int index = saved.FindIndex(pmd => pmd.genre == myCard.genre);
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.initPanel(saved[index], index);
    }
}

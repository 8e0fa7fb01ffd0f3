using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel of one of the player's power-ups: its genre, name, tier and level, and the node that upgrades it.
/// </summary>
public class UI_PowerupCardPanel : UI_Panel
{
    public Image genreImage;
    public Text nameText;
    public Text tierText;
    public Text levelText;
    public UI_PowerupPanelNode powerupPanelNode;

    public PowerupMetaData myPMD;
    public int myIndex;

    /// <summary>
    /// index is the power-up's place in the player's saved power-ups.
    /// </summary>
    public void initPanel(PowerupMetaData pmd, int index)
    {
        myPMD = pmd;
        myIndex = index;
        powerupPanelNode.myPMD = pmd;
        genreImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreToButtonImage(pmd.genre);
        nameText.text = Singleton<PowerupPool>.Instance.getPowerup(pmd.genre).name;
        tierText.text = pmd.tier.ToString();
        levelText.text = pmd.level.ToString();
    }
}

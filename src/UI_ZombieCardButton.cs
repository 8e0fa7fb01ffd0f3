using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A zombie card of the laboratory's bestiary: the card of one zombie at one tier, its frame by
/// card level, its level and a "new" mark from the player's save. A card of a zombie the player
/// has not met shows the unknown frame and is no valid card.
/// </summary>
public class UI_ZombieCardButton : MonoBehaviour
{
    public Image frameImage;
    public Image zombieIcon;
    public Text levelText;
    public GameObject newMark;

    public ZombieData myZombieData;
    public int myTier;
    public ZombieCardMetaData myZCMD;
    public bool isValidCard;

    public void init(ZombieData data, int tier)
    {
        myZombieData = data;
        myTier = tier;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        myZCMD = player.currentSave.zombieData.knownZombies.Find(zd => zd.zombieName == data.name && zd.zombieTier == tier);
        isValidCard = player.KnowZombie(data.name, tier);
        ZombieData.ZombieCardStructure card = data.tiers.Find(t => t.associatedTier == tier);
        zombieIcon.sprite = Singleton<GlobalGameController>.Instance.GetIcon(card != null ? card.iconPath : data.icon);
        updateLevelText();
    }

    /// <summary>
    /// Opens the card panel on this zombie and tier.
    /// </summary>
    public void onPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.ZombieCardPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.ZombieCardPanel.initPanel(myZombieData, myTier);
    }

    public void updateLevelText()
    {
        levelText.text = myZCMD != null ? myZCMD.cardLevel.ToString() : string.Empty;
        newMark.SetActive(myZCMD != null && myZCMD.isNew);
    }

    public void setSprite(Sprite frame)
    {
        frameImage.sprite = frame;
    }

    public void setEmptySprite(Sprite unknown)
    {
        frameImage.sprite = unknown;
        zombieIcon.enabled = false;
        levelText.text = string.Empty;
        isValidCard = false;
    }
}

/*
 * Shows one saved powerup in the lab list: its genre icon, its element colour, its tier as the
 * level, a new-notice dot, an upgrade dot that takes precedence over the notice dot, and the icon
 * of a hero who carries it. setItem stores the data and draws everything. While the item is
 * enabled, node-upgrade and item-use events redraw only the tier and the upgrade dot, and pressing
 * the item opens the detail panel and clears the new flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Laboratory_PowerupItem : MonoBehaviour
{
    public Image backgroundImage;
    public Image powerupImage;

    public TextMeshProUGUI noticeText;
    public TextMeshProUGUI levelText;

    public GameObject heroImageObj;
    public GameObject noticeDot;
    public GameObject upgradeDot;
    public Image myHeroImage;

    [HideInInspector]
    public PowerupMetaData myPMD;
    /// <summary>
    /// Passed through unchanged to the detail panel when the item is pressed.
    /// </summary>
    int myIndex;

    private void OnEnable()
    {
        UI_PowerupPanelNode.onNodeUpgraded += nodeWasUpgraded;
        PlayFabManager.OnModifiedItemUses += OnModifiedItemUses;
        // Redraws on re-enable so that changes made while hidden show up; items that were never
        // set, or were set to Genre.none, are skipped.
        if (myPMD != null && myPMD.genre != PowerUp.Genre.none)
            setItem(myPMD, myIndex);
    }

    private void OnDisable()
    {
        UI_PowerupPanelNode.onNodeUpgraded -= nodeWasUpgraded;
        PlayFabManager.OnModifiedItemUses -= OnModifiedItemUses;
    }

    public void setItem(PowerupMetaData pmd, int index)
    {
        this.myPMD = pmd;
        this.myIndex = index;
        powerupImage.sprite = UI_Global_PriceColorImage.Instance.puGenreToButtonImage(myPMD.genre);
        backgroundImage.color = UI_Global_PriceColorImage.Instance.elementColor(Singleton<PowerupPool>.Instance.getPowerup(pmd.genre).elementType);

        levelText.text = pmd.tier.ToString();
        heroImageObj.SetActive(false);

        if (myPMD.isNew)
        {
            noticeDot.SetActive(true);
            noticeText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
        } else
        {
            noticeDot.SetActive(false);
        }

        // An upgradable item hides the notice dot even when it is new.
        if (myPMD.canBeUpgraded())
        {
            upgradeDot.SetActive(true);
            noticeDot.SetActive(false);
        } else
        {
            upgradeDot.SetActive(false);
        }


        // Shows the icon of a hero whose powerupData is this pmd; when several heroes match, the
        // last one in the sequence wins.
        foreach(Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (hero.powerupData == pmd)
            {
                heroImageObj.SetActive(true);
                myHeroImage.sprite = hero.DialogIcon;
            }

        }
    }

    public void OnPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.PowerupCardPanel.initPanel(myPMD, myIndex);
        myPMD.isNew = false;
        noticeDot.SetActive(false);
    }

    /// <summary>
    /// Leaves the notice dot as it is and refreshes only the tier text and the upgrade dot.
    /// </summary>
    public void nodeWasUpgraded()
    {
        levelText.text = myPMD.tier.ToString();
        if(myPMD.canBeUpgraded())
        {
            upgradeDot.SetActive(true);
        } else
        {
            upgradeDot.SetActive(false);
        }
    }

    /// <summary>
    /// The result is ignored; any change to item uses triggers the same refresh.
    /// </summary>
    public void OnModifiedItemUses(PlayFabManager.ModifyItemUsesResult miur)
    {
        nodeWasUpgraded();
    }
}

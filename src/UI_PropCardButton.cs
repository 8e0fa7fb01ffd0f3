/*
 * Represents one upgrade card in a list. init binds the card to a ResearchData, sets its icon and
 * reads the player's save entry for that research type to show the level and either an upgrade
 * badge or a "new" notice. updateLevelText later picks the card frame from the research level and
 * refreshes the same badges. Pressing the card opens the shared prop card panel on it and passes
 * this button's parent, so the panel can step through the sibling cards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropCardButton : MonoBehaviour {

    public Image myCardImage;
    public Image myPropImage;
    public ResearchData myResearchData;
    [HideInInspector]
    public researchMetaData myRMD;

    public TextMeshProUGUI levelText;


    public GameObject noticeObject;
    public TextMeshProUGUI noticeText;

    public GameObject upgradeObject;

    [HideInInspector]
    public bool isPropButton = false;

    public researchType GetResearchType() {
        return myResearchData.rType;
    }

    public void init(ResearchData rData) {
        myResearchData = rData;

        Sprite sp;
        // The icon is replaced only when the sprite map holds the icon path; otherwise the
        // prefab's sprite stays.
        if (GlobalGameController.Instance.spriteList_Map.dictionary.TryGetValue(rData.iconPath, out sp)) {
            myPropImage.sprite = sp;
        }

        myRMD = GlobalGameController.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rmd => rmd.rType == rData.rType);
        if (myRMD != null) {
            levelText.text = myRMD.cardLevel.ToString();

            // The upgrade badge takes priority: when an upgrade is possible, the "new" notice is
            // hidden even on a new card.
            if (myRMD.canUpgrade) {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            }
            else {
                upgradeObject.SetActive(false);

                if (myRMD.isNew) {
                    noticeObject.SetActive(true);
                    noticeText.text = TextDatabase.Instance.uielementData.newNotice;
                }
                else {
                    noticeObject.SetActive(false);
                }
            }
        }
        else {
            // With no save entry, the card counts as unseen at level 0.
            levelText.text = "0"; // Default to 0 if not found
            noticeObject.SetActive(true);
            noticeText.text = TextDatabase.Instance.uielementData.newNotice;
        }
    }

    public void updateLevelText() {
        int rl = GlobalGameController.Instance.CurrentPlayer.currentSave.getResearchLevel(myResearchData.rType);
        // Frame by level: 1 or less is normal, 2 to 4 elite, 5 and 6 master, 7 and above max; for
        // example, level 5 gives the master frame.
        if (rl <= 1) {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.normalCard);
        }
        if (rl >= 2 && rl < 5) {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.eliteCard);
        }
        if (rl >= 5 && rl < 7) {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.masterCard);
        }
        if (rl >= 7) {
            setSprite(SingleInstance<MapCanvas>.Instance.LaboratoryPanel.maxCard);
        }

        // Badges and the level text are refreshed only when init found a save entry; myRMD is not
        // looked up again here.
        if (myRMD != null) {
            if (myRMD.canUpgrade) {
                upgradeObject.SetActive(true);
                noticeObject.SetActive(false);
            } else {
                upgradeObject.SetActive(false);

                if (myRMD.isNew) {
                    noticeObject.SetActive(true);
                    noticeText.text = TextDatabase.Instance.uielementData.newNotice;
                } else {
                    noticeObject.SetActive(false);
                }
            }
            levelText.text = myRMD.cardLevel.ToString();
        }
    }

    public void onPressed() {
        noticeObject.SetActive(false);
        if (isPropButton) {
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.showPanel();
            // The parent is passed so the panel can gather all sibling cards for its left and
            // right buttons.
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.initPanel(myResearchData, this.transform.parent);
        }
        else {
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.showPanel();
            SingleInstance<UI_CanvasOverlay>.Instance.PropCardPanel.initPanel(myResearchData, this.transform.parent);
        }
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountLaboratoryDots();
    }

    public void setSprite(Sprite newSprite) {
        myCardImage.sprite = newSprite;
    }

    public void setEmptySprite(Sprite newSprite) {
        myCardImage.sprite = newSprite;
        // A fully transparent color hides the prop icon and leaves only the card frame.
        myPropImage.color = new Color(0, 0, 0, 0);
    }
}

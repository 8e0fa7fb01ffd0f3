/*
 * Fills a hero-selection list with one button for each owned hero that the current level accepts,
 * then marks the heroes already in the prebattle battle deck. Both displayPanel overloads show the
 * panel, build the buttons with init, and then mark them with setButtons. setButtons resets every
 * button before marking it, so it can be run again after the deck changes. The button for the
 * prebattle panel's selected hero is kept so hidePanel can stop its animation.
 */
using UnityEngine;
using UnityEngine.UI;
public class UI_Prebattle_HeroInventoryFiller : UI_Panel {

    bool isInitialized = false;
    public GameObject panelReference;
    public GameObject buttonPrefab;

    UI_Ark_HeroButton quiveringButton;
    public void init() {
        // Removes the buttons left by an earlier call before the list is rebuilt.
        foreach (Transform t in panelReference.transform) {
            Destroy(t.gameObject);
        }

        foreach (HeroMetaData hmd in GlobalGameController.Instance.CurrentPlayer.currentSave.heroData.heros) {
            // Heroes with id 10000 or 0 are skipped, as are heroes that the current level's
            // generation data rejects.
            if (hmd.id != 10000 && hmd.id != 0 && SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.CurrentLevelGenerationData.IsHeroValidForCurrentLevel(hmd.id)) {
                GameObject newPrefab = Instantiate(buttonPrefab, transform.position, transform.rotation);
                newPrefab.transform.SetParent(panelReference.transform);
                // SetParent keeps the world scale by default, so the scale is reset to one under
                // the layout parent.
                newPrefab.transform.localScale = Vector3.one;
                newPrefab.GetComponent<UI_Ark_HeroButton>().loadHero(hmd.id, UI_HeroInformationPanel.infoType.recruited);
                newPrefab.GetComponent<UI_Ark_HeroButton>().setEmpty();
            }
        }
    }

    public void displayPanel() {
        showPanel();
        if (isInitialized) {
            setButtons();
        }
        else {
            init();
            setButtons();
        }
    }

    public void displayPanel(Hero hero) {
        showPanel();
        if (isInitialized) {
            setButtons();
        } else {
            init();
            setButtons();
        }
    }

    public void setButtons() {
        stopQuiver();
        quiveringButton = null;
        foreach (Transform t in panelReference.transform) {
            UI_Ark_HeroButton ahb = t.GetComponent<UI_Ark_HeroButton>();
            ahb.gameObject.GetComponent<Button>().interactable = true;
            ahb.checkMarkImage.gameObject.SetActive(false);
        }

        // Compares every deck entry with every button by hero ID; a matching button is disabled
        // and checked.
        foreach(GameObject go in SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.battleDeckList) {
            foreach (Transform t in panelReference.transform) {
                UI_Ark_HeroButton ahb = t.GetComponent<UI_Ark_HeroButton>();
                if (go.GetComponent<UI_Ark_HeroButton>().myHero.ID == ahb.myID) {
                    ahb.gameObject.GetComponent<Button>().interactable = false;
                    ahb.checkMarkImage.gameObject.SetActive(true);

                    if (ahb.myID == SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.selectedHeroID) {
                        ahb.beginQuiver();
                        quiveringButton = ahb;
                    }
                }
            }
        }
    }

    public void stopQuiver() {
        if (quiveringButton != null) {
            quiveringButton.endQuiver();
        }
    }

    /// <summary>
    /// This hides the base method rather than overriding it, so the quiver stops only when the
    /// method is called through this type.
    /// </summary>
    public new void hidePanel() {
        base.hidePanel();
        stopQuiver();
    }
}

/*
 * Top-row event button. A press records the event as seen, recounts the notice dots and shows the
 * event in the panel. It then raises a static event so every other enabled button hides its
 * selection highlight. Its dot shows "new" or the number of claimable sub-events.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel_Button : MonoBehaviour {
    public Image myImage;
    public GameObject selectedImage;
    public string eventID;
    public UI_NoticeDot myDot;

    public delegate void OnEventButtonPressed(string id);
    public static event OnEventButtonPressed onEventButtonPressed;

    /// <summary>
    /// Subscriptions are paired with OnDisable. The dot is refreshed only when eventID is set,
    /// since buttons are enabled before the panel assigns the ID.
    /// </summary>
    private void OnEnable() {
        onEventButtonPressed += eventButtonPressed;
        UI_ArkPanel.onRecountEvent += updateDot;

        if (!string.IsNullOrEmpty(this.eventID))
            this.updateDot();
    }

    private void OnDisable() {
        onEventButtonPressed -= eventButtonPressed;
        UI_ArkPanel.onRecountEvent -= updateDot;
    }

    public void eventButtonPressed(string id) {
        if (this.eventID != id) {
            this.selectedImage.SetActive(false);
        }
    }

    public void updateDot() {
        // The saved activity's IsNew flag takes priority; otherwise the dot shows the event's
        // claimable sub-event count.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Find(x => x.eventID == this.eventID).IsNew) {
            this.myDot.setDotNew();
        } else {
            this.myDot.setDot(true, Singleton<ActivityPool>.Instance.activities.Find(x => x.eventID == this.eventID).numberClaimableSubEvents());
        }
    }

    public void OnPressed() {
        // Pressing an already selected button does nothing.
        if (!this.selectedImage.activeSelf) {
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList.Contains(this.eventID)) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList.Add(this.eventID);
            }

            SingleInstance<MapCanvas>.Instance.UIArkPanel.recountEventNoticeDots();
            this.updateDot();

            SingleInstance<UI_CanvasOverlay>.Instance.EventPanel.eventButtonPressed(this.eventID);
            this.selectedImage.SetActive(true);

            if (onEventButtonPressed != null) {
                onEventButtonPressed(this.eventID);
            }
        }
    }
}

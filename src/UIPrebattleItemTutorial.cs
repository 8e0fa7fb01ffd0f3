/*
 * Walks the player through buying one prebattle item of type T. OnEnable asks the subclass's
 * RunTutorial, and a false answer removes this component. Otherwise a coroutine blocks touches,
 * finds the child purchase button selling a T, floats a finger over it, focuses the screen on it
 * and plays a mentor line. Tapping that button runs OnClick, which removes the finger, masks and
 * listener and then calls CompleteTutorial. The static
 * UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial flag stays raised for that whole span.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIPrebattleItemTutorial<T> : MonoBehaviour where T : PrebattleItem
{
    public GameObject fingerPrefab;
    public Button fightButton;

    public Vector3 ui_finger_offset_prebattleItem = new Vector3(0, 80, 0);
    public float screenFocus_size_prebattleBtn = 512;
    public float screenFocus_size_fightBtn = 800;

    protected Button replaceButton;

    UIPreBattlePurchaseButtons ui_btn_preBattlePurchase = null;
    protected Player player;

    protected GameObject ui_finger;
    protected bool inTutorial = false;

    Button btn;

    protected virtual void OnEnable()
    {
        replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;
        // The base RunTutorial always returns false, so only subclasses that override it keep the
        // component alive.
        if (!RunTutorial(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            Destroy(this);
            return;
        }
        StartCoroutine(StartTutorialCoroutine());
    }

    protected virtual void OnDisable()
    {
        if (inTutorial && ui_finger != null)
            Destroy(ui_finger);
    }

    protected bool FindPrebattleItemPurchaseButton<T> ()
    {
		UIPreBattlePurchaseButtons[] btn = GetComponentsInChildren<UIPreBattlePurchaseButtons>();
		for (int i = 0; i < btn.Length; i++) {
			// Returns the first matching button in hierarchy order. It is called with the class's
			// T, so it matches the item this component is for.
			if (btn[i].getItem is T) {
				ui_btn_preBattlePurchase = btn[i];
				return true;
			}
		}
		return false;
    }

    protected virtual IEnumerator StartTutorialCoroutine ()
    {

		SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive(true);
		// Waits one frame after blocking touches before searching the children.
		yield return null;
		if (!FindPrebattleItemPurchaseButton< T > ())
		{
			Debug.LogError("Can't find target prebattle item purchase button");
			// On failure the touch-blocking mask is cleared and inTutorial stays false.
			SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive(false);
			yield break;
		}
        inTutorial = true;
		player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = true;

		ui_finger = Instantiate(fingerPrefab);
		ui_finger.transform.SetParent(SingleInstance<MapCanvas>.Instance.canvasOverlay.transform, false);
		ui_finger.transform.localScale *= 0.5f;
		// The finger goes at the world-space top edge of the purchase button plus
		// ui_finger_offset_prebattleItem, which is 80 units higher by default.
		ui_finger.transform.position = UIStatic.GetWorldPositionOfUIRect(ui_btn_preBattlePurchase.transform, UIRectPoint.top) + ui_finger_offset_prebattleItem;
		ui_finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");

		btn = ui_btn_preBattlePurchase.GetComponentInChildren<Button>();
		btn.onClick.AddListener(OnClick);
		UIStatic.FocusMapUIButtonAndRegisterReplaceButton(btn, replaceButton, screenFocus_size_prebattleBtn);

		replaceButton.gameObject.SetActive(false);
        string topic = string.Empty;

		// Energy and mercenary queue a dialog topic that plays at the end, while revive speaks its
		// mentor line right away. Each branch clears the matching purchased flag.
		if (ui_btn_preBattlePurchase.getItem is PrebattleItemEnergy)
		{
			topic = "c1_d17";
			player.currentSave.tutorialData.purchasedPrebattleEnergy = false;
		}
		else if (ui_btn_preBattlePurchase.getItem is PrebattleItemRevive)
		{
			yield return Singleton<UIGlobalCanvas>.Instance.uiMentor.ChatCoroutine(Singleton<TextDatabase>.Instance.dialogData.buyRevive, 4);
			player.currentSave.tutorialData.purchasedPrebattleRevive = false;
		}
		else if (ui_btn_preBattlePurchase.getItem is PrebattleItemMercenary)
		{
		    topic = "c1_d35";
			player.currentSave.tutorialData.purchasedPrebattleMercenary = false;
		}
        if (ui_btn_preBattlePurchase != null)
        {
            // Hands the button the player's queued prebattle item of type T, if there is one.
            foreach (PrebattleItem i in player.purchaseBeforeBattle)
            {
                if (i is T)
                {
                    ui_btn_preBattlePurchase.setItem(i);
                    break;
                }
            }
        }

        if (topic.Length > 0)
        {
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine(topic, showBtns: false, timeOut: 4);
		}
		// The replace button stays hidden until the mentor line or dialog has finished.
		replaceButton.gameObject.SetActive(true);
    }

    protected void OnClick ()
    {
        ui_finger.SetActive(false);
        Destroy(ui_finger);

		btn.onClick.RemoveListener(OnClick);
		
		replaceButton.gameObject.SetActive(false);
		SingleInstance<UITutorialScreenMask>.Instance.Hide();
		SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, Vector2.zero, 512f);
		SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive(false);
		CompleteTutorial();
    }

    protected virtual bool RunTutorial(Player player)
    {
        return false;
    }

	protected virtual void CompleteTutorial ()
	{
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
    }
}

/*
 * Shows a finger hint for a tap skill, placing a bell-animated finger near the top centre of the
 * battle UI. The finger is removed once the player clicks or holds during the skill's QTE, after
 * which ShowUIHint no longer shows it.
 */
using UnityEngine;

public class UISkillHintPointView : UISkillHintView
{
    public GameObject fingerPrefab;
    GameObject fingerInstance;

    void OnDisable() {
        if (fingerInstance != null) {
            Destroy(fingerInstance);
        }
    }

    void Update() {
        if (MySkill != null) {
            // Unlike the other hints, a held button also counts here, and CanInput is not checked.
            if(MySkill.InQTE && (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))) {
                hasTouchedScreen = true;
                if (fingerInstance != null) {
                    Destroy(fingerInstance);
                }
            }
        }
    }

    public override void ShowUIHint() {
        if (hasTouchedScreen)
            return;
        base.ShowUIHint();
        fingerInstance = Instantiate(fingerPrefab);
        fingerInstance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        fingerInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 600);
        fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_Bell");
    }

    public override void Close() {
        // base.Close destroys this view's object. The finger lives under the battle UI, so it must
        // be destroyed separately.
        base.Close();
        if(fingerInstance!=null)
            Destroy(fingerInstance);    
    }
}

/*
 * Shows a progress-bar hint. ShowUI moves the view under the battle UI and resets the bar to an
 * empty 0-to-1 range, and UpdateProgress feeds it fractions. ShowUIHint adds an ice-wall finger
 * that is removed on the first click during the skill's QTE and is not shown again after that.
 */
using UnityEngine;

public class UISkillHintProgressView : UISkillHintView
{
    public UIBar progressBar;
    public GameObject fingerPrefab;
    GameObject fingerInstance;

    void Update() {
        if (MySkill != null) {
            if (MySkill.InQTE && (Input.GetMouseButtonDown(0))) {
                hasTouchedScreen = true;
                if (fingerInstance != null) {
                    Destroy(fingerInstance);
                }
            }
        }
    }

    void OnDisable() {
        if (fingerInstance != null) {
            Destroy(fingerInstance);
        }
    }

    public void ShowUI() {
        transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        // Values are fractions of 1, so 0.5 shows a half-full bar.
        progressBar.MaxValue = 1f;
        progressBar.SetValue(0f);
        progressBar.UpdateInstantly();
    }

    public void UpdateProgress(float progress) {
        progressBar.SetValue(progress);
    }

    public override void ShowUIHint() {
        if (hasTouchedScreen)
            return;
        base.ShowUIHint();
        fingerInstance = Instantiate(fingerPrefab);
        fingerInstance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        // Places the finger left of centre near the top of the battle UI.
        fingerInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(-200, 600);
        fingerInstance.GetComponentInChildren<Animator>().Play("UI_Hint_Icewall");
    }
}

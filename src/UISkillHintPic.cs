/*
 * Shows a picture hint by instantiating the hint prefab under the battle UI as its first sibling,
 * so later siblings draw over it. Close reparents the hint back under this view.
 */
using UnityEngine;

public class UISkillHintPic : UISkillHintView {
    public GameObject hintPrefab;
    GameObject hint;

    public override void ShowUIHint() {
        base.ShowUIHint();
        hint = GameObject.Instantiate(hintPrefab);
        hint.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        hint.transform.SetAsFirstSibling();
    }

    public override void Close() {
        hint.transform.SetParent(transform, false);
    }
}

/*
 * A duration hint variant that only adds a UIBar reference.
 */
using UnityEngine;

public class UISkillHintViewDuration : UISkillHintView {

    public UIBar uibar;
}

/*
 * Base class for the skill hint overlays. It holds the owning skill and the hasTouchedScreen flag
 * that subclasses set on the first QTE click. Its text label stays hidden unless ShowUIHint runs
 * for a skill the player has not learned yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillHintView : MonoBehaviour {
    public Text textHint;
    protected bool hasTouchedScreen = false;
    protected UltimateSkill skill;

    public UltimateSkill MySkill {
        get {
            return this.skill;
        }
        set {
            this.skill = value;
        }
    }

    public virtual bool HasPlayerPassedSkillTutorial {
        get {
            // With no skill assigned, the tutorial counts as passed, so no text is shown.
            if (skill == null)
                return true;
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.learnedSkills.Contains(skill.SkillMeta.ID);
        }
    }

    protected virtual void Awake() {
        if (textHint != null) {
            textHint.enabled = false;
        }
    }

    public virtual void Close() {
        Destroy(gameObject);
    }

    public virtual void ShowUIHint() {
        if (skill != null && !HasPlayerPassedSkillTutorial && textHint != null) {
            textHint.enabled = true;
            textHint.text = skill.SkillMeta.Hint;
        }
    }
}

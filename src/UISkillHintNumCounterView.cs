/*
 * Shows a hint overlay for a counted quick-time skill. ShowUI builds one icon per allowed input
 * and UpdateProgress greys out the icon for the latest count. ShowUIHint adds a finger that loops
 * through world click positions until the player first clicks during the skill's QTE while input
 * is allowed. The finger and its animation coroutine are torn down together on that click or when
 * the view is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISkillHintNumCounterView : UISkillHintView
{ 
    public GameObject single_element_prefab;
    public Transform containter;
    public GameObject fingerPrefab;
    public GameObject fx_click;
    /// <summary>
    /// Offsets relative to the current stage's position. Their height is always replaced by 0.1.
    /// </summary>
    public List<Vector3> finger_click_positions;
    GameObject fingerInstance;

    /// <summary>
    /// Coroutines are stopped only when a finger still exists.
    /// </summary>
    void OnDisable() {
        if (fingerInstance != null) {
            Destroy(fingerInstance);
            StopAllCoroutines();
        }
    }

    void Update() {
        if (!hasTouchedScreen && MySkill != null) {
            // A click counts only while the skill's QTE runs and CanInput is true.
            if (MySkill.InQTE && (Input.GetMouseButtonDown(0)) && skill.CanInput) {
                hasTouchedScreen = true;
                if (fingerInstance != null) {
                    Destroy(fingerInstance);
                    StopAllCoroutines();
                }
            }
        }
    }

    /// <summary>
    /// Icons are added in order, so child index i stands for count i+1.
    /// </summary>
    public void ShowUI(int maxNum) {
        transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        for (int i = 0; i < maxNum; i++) {
            GameObject clone = GameObject.Instantiate(single_element_prefab);
            clone.transform.SetParent(containter.transform, false);
            clone.transform.localScale = Vector3.one;
        }
    }

    public void UpdateProgress(int curNum) {
        try {
            // curNum is 1-based: a count of 3 greys the third icon, at child index 2.
            Transform elemetnTransform = containter.GetChild(curNum - 1);
            if (elemetnTransform != null) {
                elemetnTransform.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
            }
        }
        catch(ArgumentOutOfRangeException) {
        } 
        catch (NullReferenceException) {
            ; // Do nothing
        }
    }

    public override void ShowUIHint() {
        // Once the player has clicked, the finger hint is never shown again for this view.
        if (hasTouchedScreen)
            return;
        base.ShowUIHint();
        if (fingerPrefab != null) {
            fingerInstance = Instantiate(fingerPrefab);
            // Keeps its world position when reparented under the world UI.
            fingerInstance.transform.SetParent(SingleInstance<WorldUILogic>.Instance.transform, true);
            fingerInstance.transform.localScale = Vector3.one;
            StartCoroutine(PlayFingerAnimation());
        }
    }

    /// <summary>
    /// Loops until stopped. For each position it plays a 0.5 s press, spawns the click effect, then
    /// waits 0.25 s, so four positions take 3 s per cycle. Unscaled time keeps this rhythm when
    /// Time.timeScale is slowed or zero.
    /// </summary>
    IEnumerator PlayFingerAnimation() {
        Animator anim = fingerInstance.GetComponentInChildren<Animator>();
        while (true) {
            for (int i = 0; i < finger_click_positions.Count; i++) {
                Vector3 pos = finger_click_positions[i] + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
                pos.y = 0.1f;
                fingerInstance.transform.position = pos;
                anim.Play("UI_Hint_Meteor_Updown", -1, 0f);

                float timer = 0.5f;
                yield return new WaitUntil(() => {
                    if (timer > 0) {
                        timer -= Time.unscaledDeltaTime;
                        return false;
                    }
                    return true;
                });
                if (fx_click != null) {
                    // Click effects are instantiated here and not tracked by this view.
                    GameObject.Instantiate(fx_click, pos, fx_click.transform.rotation);
                }

                timer = 0.25f;
                yield return new WaitUntil(() => {
                    if (timer > 0) {
                        timer -= Time.unscaledDeltaTime;
                        return false;
                    }
                    return true;
                });
            }
        }
    }
}

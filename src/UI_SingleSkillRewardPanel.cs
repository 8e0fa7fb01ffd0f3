/*
 * Shows a single skill reward as a popup. setSkillHero points the skill card panel at a hero and
 * fills the tile. showPanel turns on the background and foreground and starts a scale pop on the
 * tile, and hidePanel only turns those two objects off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class UI_SingleSkillRewardPanel : SingleInstance<UI_SingleSkillRewardPanel> {

    public UI_SkillButton_Inventory skillButton;
    public float popScaleValue;
    public float popUpTime;
    public float popDownTime;

    [Header("Other")]
    public GameObject background;
    public GameObject foreground;

    public Animator myAnimator;

    private Coroutine popCoroutine;
    private Vector3 popNormalScale;


    public void setSkillHero(SkillMetaData smd, Hero h){
        SingleInstance<UI_SkillCardPanel>.Instance.SetHero(h);
        skillButton.setSkill(smd);
    }

    public IEnumerator popRoutine()
    {
        Vector3 normalScale = skillButton.transform.localScale;
        popNormalScale = normalScale;
        // The tile grows to popScaleValue times its size over popUpTime and shrinks back over
        // popDownTime; with 1.2 it grows by a fifth. Unscaled time keeps the pop running even when
        // Time.timeScale is 0, and the last assignment restores the exact starting scale.
        Vector3 popScale = normalScale * popScaleValue;
        float timer = 0;
        while(timer < popUpTime)
        {
            timer += Time.unscaledDeltaTime;
            skillButton.transform.localScale = Vector3.Lerp(normalScale, popScale, timer / popUpTime);
            yield return null;
        }
        timer = 0;
        while(timer < popDownTime)
        {
            timer += Time.unscaledDeltaTime;
            skillButton.transform.localScale = Vector3.Lerp(popScale, normalScale, timer / popDownTime);
            yield return null;
        }
        skillButton.transform.localScale = normalScale;
        popCoroutine = null;
    }

    public void showPanel()
    {
        background.SetActive(true);
        foreground.SetActive(true);
        if (popCoroutine != null)
        {
            StopCoroutine(popCoroutine);
            skillButton.transform.localScale = popNormalScale;
        }
        popCoroutine = StartCoroutine(popRoutine());
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }
}

/*
 * Makes a prop pulse while in its active state by pushing a named color modifier, with an additive
 * color and a rim, to the ChangeColorLogic base every frame. A coroutine runs a timer up and down
 * between 0 and colorChangeDuration and blends both colors from timer over duration. At the
 * color_black end it pauses for colorChangeInterval seconds. ShowNormalState stops the pulse and
 * resets the color change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 物体根据设定的颜色，在新旧颜色之间变色；替代Pressure Toggle用
public class PropChangeColorLogic : ChangeColorLogic
{
    public const string colorModName = "activeStateColorMod";
    
    [Header("Prop Change Color")]
    [Tooltip("Is the speical color enabled on start")]
    public bool activateOnEnable = false;
    private bool isShowingActivateState = false; // Shortcut to check if spceial mode enabled
    private EffectableObjectColorMod activateStateColorMod;
    public Color color_shine = new Color(1f, 200f / 255f,10f / 255f,1f/ 255f * 100f);
    public Color color_black = Color.black;
    public Color rimColor = new Color(253f / 255f, 196f / 255f, 9f / 255f);
    public float rimVal = 1f;
    [Tooltip("Duration to change from A to B")]
    public float colorChangeDuration = 0.5f; // Duration from A to B
    [Tooltip("Wait time between each color change loop")]
    public float colorChangeInterval = 3f; // Wait time between each loop

    protected override void Awake()
    {
        base.Awake();
        // Rim power is read only here, so later edits to rimVal have no effect; color_shine and
        // rimColor are re-read in every frame's blend.
        activateStateColorMod = new EffectableObjectColorMod(colorModName, false, Color.white, true ,color_shine)
        {
            rim = new RimProperty { changeRim = true, rimColor = rimColor, rimPower = rimVal }
        };
    }

    private void OnEnable()
    {
        if (activateOnEnable)
        {
            ShowActivateState();
        }
    }
    private void OnDisable()
    {
        ShowNormalState();
    }

    public void ShowActivateState()
    {
        // The flag stops a second call from starting a parallel pulse.
        if (!isShowingActivateState)
        {
            StartCoroutine(ShowActivateStateCoroutine());
        }
    }
    public void ShowNormalState()
    {
        StopAllCoroutines();
        isShowingActivateState = false;
        ResetColorChange();
    }

    IEnumerator ShowActivateStateCoroutine()
    {
        isShowingActivateState = true;
        float time = colorChangeDuration;
        float timer = 0f;
        bool fromAToB = true;
        WaitForSeconds waitForInterval = new WaitForSeconds(colorChangeInterval);
        while (isShowingActivateState)
        {
            if (fromAToB)
            {
                timer += Time.deltaTime;
                if (timer >= time)
                {
                    fromAToB = !fromAToB;
                    if (colorChangeInterval >= 0f)
                    {
                        // The pause comes before this frame's blend, so the color holds while
                        // waiting; Color.Lerp clamps a ratio above 1 to 1.
                        yield return waitForInterval;
                    }
                }
            }
            else
            {
                timer -= Time.deltaTime;
                if (timer <= 0f)
                {
                    fromAToB = !fromAToB;
                }
            }

            // Example: with duration 0.5 and timer 0.25 the ratio is 0.5, halfway between
            // color_shine and color_black.
            activateStateColorMod.additive = Color.Lerp(color_shine, color_black, (timer / time));
            activateStateColorMod.rim.rimColor = Color.Lerp(rimColor, Color.black, (timer / time));
            PushColorChange(activateStateColorMod);
            yield return null;
        }
    }
}

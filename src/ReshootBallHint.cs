/*
 * Shows an animated finger on the reload button when the ball is still far up the table some
 * seconds after the level enters phase 2. Start caches the button, and the phase event starts a
 * delayed check of the ball's z against an anchor. ShowHint builds the finger under the button. A
 * reload click hides it, and Update hides it during tutorials, pauses or cinematics. Hiding
 * destroys the instance, so each show builds a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELSARA;

public class ReshootBallHint : HintComponent
{
    public GameObject fingerPrefab;

    public float fingerPositionOffsetY = 300;

    private BattleButtonReload battleButton;
    private HintAnimLogic fingerAnimator;

    private Vector3 fingerPostion;

    public Transform showHintFurthestPointAnchor;
    [Tooltip("The furthest point which is an anchor to decide whether the ball is close enough to trigger hint.")]
    public float showHintDelayAfterEnterPhase = 8;

    public int fingerAnimID = 3;

    private void Start()
    {
        battleButton = FindObjectOfType<BattleButtonReload>();


        fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
        fingerPostion.y += fingerPositionOffsetY;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        BattleButtonReload.OnReloadButtonClicked += Handle_BattleButtonReload_OnReloadButtonClicked;

        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }


    protected override void OnDisable()
    {
        base.OnDisable();

        BattleButtonReload.OnReloadButtonClicked -= Handle_BattleButtonReload_OnReloadButtonClicked;

        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;

        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    void Update()
    {
        if (!this.IsActivated)
        {
            return;
        }

        // While a tutorial, pause or cinematic is active, any visible hint is removed every frame.
        if (inTutorial || isGamePaused || inCinematic)
        {
            if (isShowingHint)
            {
                HideHint();
            }
            return;
        }
    }

    void LevelLogic_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        // The check is skipped if a hint is already visible.
        if (levelLogic.LevelID == this.LevelID && phase == 2 && !isShowingHint)
        {
            StartCoroutine(DelayedShowHint());
        }
    }

    IEnumerator DelayedShowHint()
    {
        yield return new WaitForSeconds(showHintDelayAfterEnterPhase);

        // Without an anchor, the limit is the stage's z minus 16. With a stage at z 0 the limit is
        // -16, so a ball at z -10 shows the hint.
        float anchorZ = (showHintFurthestPointAnchor != null) ? showHintFurthestPointAnchor.position.z : SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 16;
        if (SingleInstance<BattleController>.Instance.MainBall != null && SingleInstance<BattleController>.Instance.MainBall.transform.position.z > anchorZ)
        {
            ShowHint();
        }
    }

    void Handle_BattleButtonReload_OnReloadButtonClicked()
    {
        if (isShowingHint)
        {
            HideHint();
        }
    }

    public override void ShowHint()
    {
        if (!isShowingHint)
        {
            isShowingHint = true;

            if (hintInstance == null)
            {
                hintInstance = Instantiate(fingerPrefab);
                RectTransform fingerRec = hintInstance.GetComponent<RectTransform>();
                // The scale is set while the finger sits under the button's parent. SetParent
                // keeps world transforms by default, so the finger keeps that size under the
                // button.
                fingerRec.SetParent(battleButton.transform.parent);
                fingerRec.localScale = Vector3.one;
                fingerRec.SetParent(battleButton.button.transform);
                fingerRec.anchoredPosition = Vector2.zero;
                fingerRec.anchoredPosition += Vector2.up * fingerPositionOffsetY;

                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);

                // A finger built during a cinematic starts inactive.
                if (inCinematic)
                {
                    hintInstance.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The instance is destroyed rather than hidden, so the next ShowHint builds it again.
    /// </summary>
    public override void HideHint()
    {
        if (isShowingHint)
        {
            isShowingHint = false;
            if (hintInstance != null)
                Destroy(hintInstance);
        }
    }
}

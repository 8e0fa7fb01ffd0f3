/*
 * Freezes play to point out a dropped power-up and then the first hero icon.
 * EnterPowerupTutorial_OnDropPowerup checks that the current stage matches LevelID, stores the
 * trigger and starts the coroutine. The coroutine sets time to zero, blocks input and focuses on
 * the trigger, then runs three timed DialogWait steps. It resumes play for a second, freezes
 * again, reorders the mask near the hero panel and focuses the icon for one more step.
 * CompleteTutorial restores input, time, mask order and focus, then saves the powerup flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerUpTutorial : TutorialComponent
{
    public float focusMaskSize_puNum = 300;
    public Vector3 ui_focus_offset_pu = new Vector3(-20, -20, 0);

    private GameObject powerupTrigger;
    /// <summary>
    /// Shared between the mask-click handler and DialogWait. A click is recorded only while
    /// isWaitingInput is true.
    /// </summary>
    private bool isWaitingInput, hasInput;

    /// <summary>
    /// Saved before the mask is reordered, and written back in CompleteTutorial.
    /// </summary>
    int originalMaskSiblingID;

    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Handle_GameController_OnBattleBegan;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        BattleController.OnBattleBegan -= Handle_GameController_OnBattleBegan;

        UITutorialScreenMask.OnScreenMaskClicked -= Handle_ScreenMaskUI_OnScreenMaskClicked;
    }

    protected override bool CanEnterTutorial()
    {
        if (!base.CanEnterTutorial())
        {
            return false;
        }

        // Besides the base checks, the tutorial runs only on the stage whose LevelID matches this
        // component.
        return SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID;
    }
    void EnterPowerupTutorial_OnDropPowerup(GameObject _powerUpTrigger)
    {
        if (!CanEnterTutorial())
        {
            return;
        }

        powerupTrigger = _powerUpTrigger;

        EnterTutorial();
    }

    /// <summary>
    /// Clicks that come while no window is open are dropped.
    /// </summary>
    void Handle_ScreenMaskUI_OnScreenMaskClicked()
    {
        if (isWaitingInput)
        {
            hasInput = true;
            isWaitingInput = false;
        }
    }

    void Handle_GameController_OnBattleBegan()
    {
        Init();
    }

    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            this.enabled = false;
            Destroy(this);
        }
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.powerup;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        UITutorialScreenMask.OnScreenMaskClicked += Handle_ScreenMaskUI_OnScreenMaskClicked;
        StartCoroutine(TutorialCoroutine());
    }

    /// <summary>
    /// Uses unscaled time because the time scale is zero. Clicks are ignored for the first second,
    /// and a click between 1 s and 3 s ends the step. Clicks after 3 s do not end it early, and at
    /// 4 s it ends anyway. With startTime 10, a click at 12 returns true, and with no click it
    /// returns true at 14.
    /// </summary>
    bool DialogWait(float startTime)
    {
        if (!isWaitingInput && Time.unscaledTime - startTime > 1)
            isWaitingInput = true;

        if (isWaitingInput && Time.unscaledTime - startTime < 3)
        {
            if (hasInput)
            {
                hasInput = false;
                isWaitingInput = false;
                return true;
            }
        }
        else if (Time.unscaledTime - startTime >= 4)
        {
            hasInput = false;
            isWaitingInput = false;
            return true;
        }

        return false;
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // Scaled wait, so play runs one normal second before the freeze.
        yield return new WaitForSeconds(1);

        ///////slow mo tutorial///////

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f);

        SingleInstance<UITutorialScreenMask>.Instance.Show();

        SingleInstance<InputController>.Instance.canInput = false;
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, Camera.main.WorldToScreenPoint(powerupTrigger.transform.position));
        /////` say dialog
        float startTime = Time.unscaledTime;
        yield return new WaitUntil(() =>
        {
            return DialogWait(startTime);
        });
        // Each dialog step closes the base dialog, if one is present, before the next step starts.
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        /////` say dialog
        startTime = Time.unscaledTime;
        yield return new WaitUntil(() =>
        {
            return DialogWait(startTime);
        });
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        /////` say dialog
        startTime = Time.unscaledTime;
        yield return new WaitUntil(() =>
        {
            return DialogWait(startTime);
        });
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, default);

        // Scaled again, so the game plays for one second between the two frozen phases.
        yield return new WaitForSeconds(1);

        ////slowmo 2

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f);

        originalMaskSiblingID = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
        // Moves the mask to the hero panel's position among its siblings, which changes how the
        // two are drawn over each other.
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(SingleInstance<BattleUILogic>.Instance.heroPanel.GetSiblingIndex());

        SingleInstance<UITutorialScreenMask>.Instance.Show();

        // Reparents the dialog to the battle UI, keeping its world position.
        dialog.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, true);

        ////show focus

        UIHeroIconInBattle icon = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.FirstHeroIconPair.icon;
        // The offset moves the focus circle from the icon's position. focusMaskSize_puNum sets its
        // size.
        Vector3 pos = icon.transform.position + ui_focus_offset_pu;

        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, pos, focusMaskSize_puNum);

        /////` say dialog
        startTime = Time.unscaledTime;
        yield return new WaitUntil(() =>
        {
            return DialogWait(startTime);
        });
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        CompleteTutorial();
    }

    /// <summary>
    /// Also runs the cleanup that the coroutine already did, so ending at any step leaves input,
    /// time, mask order and focus restored.
    /// </summary>
    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        SingleInstance<InputController>.Instance.canInput = true;

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(originalMaskSiblingID);
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, default);

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.powerup = true;
        this.enabled = false;
    }
}

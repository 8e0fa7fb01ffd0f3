/*
 * Shows a one-time comic and mentor message the first time a ball falls out of bounds during a
 * stage, once the prologue flag is set. On battle start, Init unloads the comic and disables the
 * component if the lesson is already done. The out-of-bounds handler enters the lesson only when
 * no cinematic, tutorial, mentor message or chat is active. The coroutine waits one frame and
 * stops if the stage state has changed. Otherwise it slows play, hides the skill button, raises a
 * dark mask with the comic and waits for the mentor. CompleteTutorial then restores everything and
 * saves the flag.
 */
using UnityEngine;
using System.Collections;

public class FirstBallDropTutorial : TutorialComponent
{
    public Sprite comic;
    private GameObject ball;
    private bool isBallOutofBounds;
    private float lastPressReloadBtnTime = -99f; // 最後一次按下重抽的時間

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Handle_GameController_OnBattleBegan;
        PinballGameLogic.OnBallOutOfBounds += Handle_PinballGameLogic_OnBallOutOfBounds;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Handle_GameController_OnBattleBegan;
        PinballGameLogic.OnBallOutOfBounds -= Handle_PinballGameLogic_OnBallOutOfBounds;
    }

    /// <summary>
    /// This replaces the base check entirely and has no level check, so any stage can trigger it.
    /// </summary>
    protected override bool CanEnterTutorial()
    {
        if (inCinematic)
            return false;
        if (inTutorial)
            return false;
        if (UIGlobalCanvas.Instance.uiMentor.isShowing)
            return false;
        if (DialogEventManager.Instance.inChat)
            return false;

        return true;
    }

    protected override void Handle_GameController_OnLevelFinished(int curLevel)
    {
        if (curLevel == LevelID)
        {
            isBallOutofBounds = false;
        }
    }

    void Handle_GameController_OnBattleBegan()
    {
        Init();
    }

    void Handle_PinballGameLogic_OnBallOutOfBounds(PinballGameLogic obj)
    {
        // Nothing happens until the save's prologueLevel flag is set.
        if (!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel) return;

        if (BattleController.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            isBallOutofBounds = true;

            if (!CanEnterTutorial()) return;
            
            EnterTutorial();
        }
    }

    public override void Init()
    {
        base.Init();

        if (this.CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer))
        {
            Resources.UnloadAsset(this.comic);
            this.comic = null;
            this.enabled = false;
        }
    }

    public override bool CheckPlayerProgress(Player player)
    {
        // testAllTutorials forces the lesson to count as not done, so it replays.
        if (GlobalGameController.Instance.testAllTutorials)
            return false;

        return player.currentSave.tutorialData.ballDrop;
    }

    public override void EnterTutorial()
    {
        // Starts the coroutine directly, without calling the base EnterTutorial.
        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // One frame lets the battle state settle before the check below.
        yield return null;

        // 按了重抽之後mini tutorial就不跑了 (context)
        if (BattleController.Instance.CurrentBattleState != BattleController.State.inStage)
            yield break;

        // Play is slowed to 0.1 rather than frozen, unlike the other lessons.
        PinballUtility.Instance.SlowMotionInstant(0.1f, 1e13f);
        BattleUILogic.Instance.battleButtonSkill.forceHidden = true;

        UITutorialScreenMask.Instance.darkMask = true;
        // The mask's index is kept locally and restored after the mentor closes, before
        // CompleteTutorial runs.
        int index = UITutorialScreenMask.Instance.transform.GetSiblingIndex();
        UITutorialScreenMask.Instance.transform.SetAsLastSibling();
        UITutorialScreenMask.Instance.Show();

        // The focus mask is skipped when there is no ball reference.
        if (ball != null)
            BattleUILogic.Instance.ScreenFocusMask(true, Camera.main.WorldToScreenPoint(ball.transform.position), 512);

        InputController.Instance.canInput = false;

        UIGlobalCanvas.Instance.globalImage.sprite = comic;
        UIGlobalCanvas.Instance.globalImage.gameObject.SetActive(true);
        UIGlobalCanvas.Instance.uiMentor.SetPositions(1);

        UIGlobalCanvas.Instance.uiMentor.InGameSay(new SingleDialogData
        {
            content = TextDatabase.Instance.dialogData.tutorial_firstBallDropTutorial,
            speaker = CharacterAvatar.Mentor,
        }, true, true, false, 0.2f, 999f, -1f, Extent.none);

        yield return new WaitWhile(() => UIGlobalCanvas.Instance.uiMentor.isShowing);
        
        UITutorialScreenMask.Instance.Hide();
        UITutorialScreenMask.Instance.darkMask = false;
        UITutorialScreenMask.Instance.transform.SetSiblingIndex(index);

        CompleteTutorial();
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        PinballUtility.Instance.StopSlowMotion();
        BattleUILogic.Instance.battleButtonSkill.forceHidden = false;
        InputController.Instance.canInput = true;
        BattleUILogic.Instance.ScreenFocusMask(false, new Vector2(), 512f);
        UIGlobalCanvas.Instance.globalImage.sprite = null;
        UIGlobalCanvas.Instance.globalImage.gameObject.SetActive(false);

        if (dialog != null)
            dialog.FinishDialog();

        AnalyticsManager.sendTutorialTriggerEvent (AnalyticsManager.tutorialTriggerEvent.Opt_BallDrop);

        // The flag is saved only on completion, so an aborted run can trigger again.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.ballDrop = true;
        Resources.UnloadAsset(this.comic);
        this.comic = null;

        // The component is disabled here but not destroyed.
        this.enabled = false;
    }
}

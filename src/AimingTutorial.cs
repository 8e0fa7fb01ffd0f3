/*
 * Runs a one-time pinball aiming lesson on the stage whose ID matches LevelID, and records its
 * completion in the save flag tutorialData.flipperAim. Init hides the skill and reload buttons, or
 * destroys the component when the flag is already set. The first effective ball-direction
 * indicator on the stage calls EnterTutorial, which sets the flag and, while finishTutorialPhase
 * is 0, runs SideFlipTutorial. The midline flow shows finger markers and dialogs, freezes the
 * flipper motors and then waits for flipper presses. A single-flipper press restarts the emphasis
 * dialog, and a both-flipper press praises the player and completes the tutorial. The level ending
 * early also completes it, and CompleteTutorial shows the two buttons again.
 */
using UnityEngine;
using System.Collections;

public class AimingTutorial : TutorialComponent
{
    /// <summary>
    /// Integer passed as "trigAnim" to the Animator of each spawned finger marker.
    /// </summary>
    public int trigAnimID = 3;
    /// <summary>
    /// Partner-wait frame count given to every flipper while the midline lesson runs.
    /// </summary>
    public int overrideWaitFrame = 10;

    public GameObject fingerPrefabDownwards;
    public GameObject fingerPrefabUpwards;
    public Vector2 fingerPostion;

    public GameObject touchFX;
    GameObject leftTouchFX;
    GameObject rightTouchFX;

    /// <summary>
    /// Gathered once in Awake. OnEnable then sorts it by slot into leftFlipper and rightFlipper,
    /// which stay null if no flipper has that slot.
    /// </summary>
    private FlipperPhysicalLogic[] flippers;
    private GameObject leftFlipper;
    private GameObject rightFlipper;

    private int maxTutorialPhase = 3;

    public float ui_circle_scale = 1f;
    public float ui_finger_scale = .3f;
    /// <summary>
    /// Anchored offsets of the touch circles inside their finger markers, mirrored on x so each
    /// circle sits on the outer side of its flipper.
    /// </summary>
    public Vector2 ui_circle_r_offset = (Vector3)new Vector2(150f, -100f);
    public Vector2 ui_circle_l_offset = (Vector3)new Vector2(-150f, -100f);

    private GameObject fingerInstanceLeft;
    private GameObject fingerInstanceRight;
    private Vector3 ballPos_tutor1;
    private Vector3 balldir_tutor1;

    BattleButtonSkill buttonSkill;
    private BattleButtonReload buttonReload;

    /// <summary>
    /// Set by a screen-mask click and read by the dialog wait loops, which reset it after each
    /// dialog.
    /// </summary>
    private bool interruptDialog;

    private void Awake()
    {
        flippers = GameObject.FindObjectsOfType<FlipperPhysicalLogic>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        BattleController.OnBattleBegan += Init;
        BattleController.OnStageStart += BattleController_OnStageStart;

        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective += HandleEnterTutorial_OnBallDirectionIndicatorEffective;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
        UITutorialScreenMask.OnScreenMaskClicked += StopDialogAndContinue_OnScreenMaskClicked;

        // Awake runs before the first OnEnable, so flippers is already filled here.
        foreach (var flipper in flippers){
            if (flipper.slot == ShipItemSlot.left) {
                leftFlipper = flipper.gameObject;
            }
            else if (flipper.slot == ShipItemSlot.right)
            {
                rightFlipper = flipper.gameObject;
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        BattleController.OnStageStart -= BattleController_OnStageStart;

        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective -= HandleEnterTutorial_OnBallDirectionIndicatorEffective;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
        UITutorialScreenMask.OnScreenMaskClicked -= StopDialogAndContinue_OnScreenMaskClicked;

        // Also removes the press handlers, so a component destroyed or disabled mid-lesson leaves
        // no handler on the static flipper events.
        FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    public override void Init()
    {
        // On a save that already finished this lesson the component removes itself, so none of its
        // handlers or buttons are touched again.
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }

        buttonSkill = FindObjectOfType<BattleButtonSkill>();
        // Both buttons stay hidden until CompleteTutorial clears forceHidden.
        buttonSkill.forceHidden = true;

        buttonReload = FindObjectOfType<BattleButtonReload>();
        buttonReload.forceHidden = true;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.flipperAim;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        // The flag is saved on entry rather than on success, so a player who leaves mid-lesson is
        // not shown it again in a later battle.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.flipperAim = true;

        int tutorialPhase = finishTutorialPhase;

        if (tutorialPhase == 0)
        {
            // Slow motion starts at once and is stopped again inside SideFlipTutorial.
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);
            StartCoroutine(SideFlipTutorial());
        }
    }

    protected IEnumerator SideFlipTutorial()
    {
        // GetOrAddComponent ensures each flipper's indicator effect carries a
        // TimeScaleIndependentParticleSystem.
        leftFlipper.GetComponent<FlipperPhysicalLogic>().DirectionIndicator.indicatorFX
            .GetOrAddComponent<TimeScaleIndependentParticleSystem>();
        rightFlipper.GetComponent<FlipperPhysicalLogic>().DirectionIndicator.indicatorFX
            .GetOrAddComponent<TimeScaleIndependentParticleSystem>();

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
        rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
        yield return null;
    }

    private void StopDialogAndContinue_OnScreenMaskClicked()
    {
        if (dialog != null)
        {
            interruptDialog = true;
        }
    }

    protected IEnumerator MidlineFlipTutorial()
    {
        // Keeps the first flipper's current partner-wait value in defaultWaitFrame, then gives
        // every flipper overrideWaitFrame.
        defaultWaitFrame = flippers[0].maxWaitForPartnerFrame;

        foreach (FlipperPhysicalLogic flipper in flippers)
        {
            flipper.maxWaitForPartnerFrame = overrideWaitFrame;
        }

        // The markers are placed by projecting world points to the screen, so they must wait until
        // the camera stops moving.
        yield return new WaitUntil(() => {
            return SingleInstance<BattleController>.Instance.CameraLogic.InTransition == false;
        });

        FlipperBallDirectionIndicator[] directionIndicators = FindObjectsOfType<FlipperBallDirectionIndicator>();
        foreach (FlipperBallDirectionIndicator indicator in directionIndicators)
        {
            indicator.Pause();
        }

        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The mask is shown and input is blocked while the intro dialogs play. Both are restored
        // before the presses are awaited.
        SingleInstance<InputController>.Instance.canInput = false;

        fingerInstanceLeft = Instantiate(fingerPrefabDownwards);
        fingerInstanceRight = Instantiate(fingerPrefabDownwards);

        leftTouchFX = Instantiate(touchFX);
        rightTouchFX = Instantiate(touchFX);
        leftTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rightTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);

        RectTransform rect = fingerInstanceRight.GetComponent<RectTransform>();
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rect.localScale = Vector3.one * ui_finger_scale;
        // The marker sits 2.5 units outward of the flipper, 5 forward and 4.5 up, converted to a
        // screen position for the UI canvas.
        rect.position = Camera.main.WorldToScreenPoint(rightFlipper.transform.position + Vector3.right * 2.5f + Vector3.forward * 5 + Vector3.up * 4.5f);
        rightTouchFX.transform.localScale = Vector3.one * ui_circle_scale;
        rightTouchFX.transform.SetParent(rect, false);
        rightTouchFX.GetComponent<RectTransform>().anchoredPosition = ui_circle_r_offset;
        fingerInstanceRight.GetComponentInChildren<Animator>().SetInteger("trigAnim",trigAnimID);

        rightTouchFX.GetComponentInChildren<Animator>().Play("Zoom_Loop");


        rect = fingerInstanceLeft.GetComponent<RectTransform>();
        // The left marker is turned 180 degrees about the up axis, so it shows as a mirror image
        // of the right one.
        rect.Rotate(Vector3.up, 180);
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rect.localScale = Vector3.one * ui_finger_scale;
        rect.position = Camera.main.WorldToScreenPoint(leftFlipper.transform.position + Vector3.left * 2.5f + Vector3.forward * 5 + Vector3.up * 4.5f);
        leftTouchFX.transform.localScale = Vector3.one * ui_circle_scale;
        leftTouchFX.transform.SetParent(rect, false);
        leftTouchFX.GetComponent<RectTransform>().anchoredPosition = ui_circle_l_offset;
        fingerInstanceLeft.GetComponentInChildren<Animator>().SetInteger("trigAnim",trigAnimID);
        
        leftTouchFX.GetComponentInChildren<Animator>().Play("Zoom_Loop");

        dialog = Singleton<DialogManager>.Instance.FirstHeroFastDialog(Singleton<TextDatabase>.Instance.dialogData.turotial_midline_intro, 0.2f, 999f);
        // The dialog shows for 180 frames at most. A mask click only cuts it short after frame 60,
        // so it always stays up for at least 61 frames.
        for (int i = 0; i < 180; i++)
        {
            if (i > 60 && interruptDialog)
            {
                break;
            }

            yield return null;
        }
        interruptDialog = false;
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        dialog = Singleton<DialogManager>.Instance.FirstHeroFastDialog(Singleton<TextDatabase>.Instance.dialogData.tutorial_aimTutorial_midlineKick, 0.2f, 999f);
        // Same wait as above, but capped at 90 frames, so a click can only shorten it by the last
        // 29 frames or so.
        for (int i = 0; i < 90; i++)
        {
            if (i > 60 && interruptDialog)
            {
                break;
            }

            yield return null;
        }
        interruptDialog = false;
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<InputController>.Instance.canInput = true;

        leftFlipperPhysic = leftFlipper.GetComponent<FlipperPhysicalLogic>();
        rightFlipperPhysic = rightFlipper.GetComponent<FlipperPhysicalLogic>();
        // The flipper motors stay off until MidlinePraise turns them on, while the press events
        // below decide the result.
        leftFlipperPhysic.EnableMotor(false);
        rightFlipperPhysic.EnableMotor(false);

        FlipperPhysicalLogic.OnBothFlippersPressed += Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed += ReHitBall_OnSingleFlippersPressed;
    }

    Coroutine midlineRetutorCoroutine = null;
    private FlipperPhysicalLogic leftFlipperPhysic;
    private FlipperPhysicalLogic rightFlipperPhysic;

    /// <summary>
    /// Starts again on each single-flipper press. It holds the emphasis dialog until neither of the
    /// first two flippers is pressed, then keeps it for 120 more frames.
    /// </summary>
    protected IEnumerator MidlineReTutor()
    {
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        dialog = Singleton<DialogManager>.Instance.FirstHeroFastDialog(Singleton<TextDatabase>.Instance.dialogData.tutorial_aimTutorial_emphasize, 0.2f, 999f);

        yield return new WaitUntil(() =>
        {
            return flippers[0].IsPressed == false && flippers[1].IsPressed == false;
        });

        for (int i = 0; i < 120; i++)
        {
            yield return null;
        }

        if (dialog != null)
        {
            dialog.FinishDialog();
        }
    }

	private int defaultWaitFrame;
	private int finishTutorialPhase;

    /// <summary>
    /// Turns the motors back on, shows the praise dialog for 60 frames and then ends the lesson
    /// through CompleteTutorial.
    /// </summary>
    protected IEnumerator MidlinePraise()
    {
        leftFlipperPhysic.EnableMotor(true);
        rightFlipperPhysic.EnableMotor(true);

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        dialog = Singleton<DialogManager>.Instance.FirstHeroFastDialog(Singleton<TextDatabase>.Instance.dialogData.tutorial_goodjob, 0.2f, 999f);
        for (int i = 0; i < 60; i++)
        {
            yield return null;
        }

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        CompleteTutorial();
    }

    #region Event Handler

    public void ReHitBall_OnSingleFlippersPressed()
    {
        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        // Stops the running emphasis coroutine first, so repeated single presses never stack waits
        // that would each close a later dialog.
        if (midlineRetutorCoroutine != null)
        {
            StopCoroutine(midlineRetutorCoroutine);
        }
        midlineRetutorCoroutine = StartCoroutine(MidlineReTutor());
    }

    public void Praise_OnBothFlippersPressed()
    {
        Destroy(fingerInstanceLeft);
        Destroy(fingerInstanceRight);
        Destroy(leftTouchFX);
        Destroy(rightTouchFX);

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        // MidlinePraise runs on after this method returns, so the markers are removed and the
        // handlers are dropped right away. The completion follows 60 frames later.
        StartCoroutine(MidlinePraise());

		finishTutorialPhase = 2;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.flipperAim = true;

		// The handlers are unsubscribed so further presses cannot start a second praise or another
		// emphasis dialog.
		FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        // Undoes the indicator pause from the midline setup, so indicators run again whichever way
        // the lesson ends.
        FlipperBallDirectionIndicator[] directionIndicators = FindObjectsOfType<FlipperBallDirectionIndicator>();
        foreach (FlipperBallDirectionIndicator indicator in directionIndicators)
        {
            indicator.Unpause();
        }

        if (dialog != null)
        {
            dialog.FinishDialog();
        }


        buttonReload.forceHidden = false;
        buttonSkill.forceHidden = false;
    }

    private void HandleEnterTutorial_OnBallDirectionIndicatorEffective(Vector3 pos, Vector3 dir)
    {
        // Ignores indicator events from other stages and stays subscribed for them.
        if (SingleInstance<BattleController>.Instance.CurrentStageId != LevelID)
            return;

        ballPos_tutor1 = pos;
        balldir_tutor1 = dir;
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer) == false)
        {
            if (SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID)
            {
                EnterTutorial();
            }
        }
        // On the matching stage this handler runs only once, whether or not the lesson was
        // entered.
        FlipperBallDirectionIndicator.OnBallDirectionIndicatorEffective -= HandleEnterTutorial_OnBallDirectionIndicatorEffective;
    }

    private void HandleEnterTutorial_OnEnterPhase(LevelLogic stage, int phase)
    {
        // While the lesson runs, reaching phase 2 of this level stops any slow motion still
        // active.
        if (inTutorial)
        {
            if (SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID && phase == 2)
            {
                SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            }
        }
    }

    public void OnCameraFocused()
    {
        PinballGameLogic ball = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        // A ball still held by the cannon is released and landed first, so moving it below does
        // not leave the cannon holding it.
        if (SingleInstance<BattleController>.Instance.Cannon.HasBall)
        {
            SingleInstance<BattleController>.Instance.Cannon.ReleaseBall(Vector3.back);
            ball.GetComponent<PinballPhysicalLogic>().LandOnGround();
        }
        // The ball is placed 10 units back from the stage origin, snapped to the ground and made
        // non-kinematic, so physics moves it again.
        ball.transform.position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10;
        ball.GetComponent<PinballPhysicalLogic>().AdjustVerticalPositionOnGround();
        ball.GetComponent<Rigidbody>().isKinematic = false;
    }

    public void OnCameraDefocusedAndEnterMidlineTutorial()
    {
        if (SingleInstance<BattleController>.Instance.Cannon.IsActivated)
        {
            // The cannon is shut off and the camera pulled back only when the cannon was active.
            // The lesson is entered either way.
            SingleInstance<BattleController>.Instance.Cannon.SetActive(false);
            SingleInstance<BattleController>.Instance.CameraLogic.OnGoingBackWard();
        }
        EnterTutorial();
    }

    protected override void Handle_GameController_OnLevelFinished(int stageid)
    {
        // Covers a level that ends mid-lesson. The markers are removed, the motors turned back on
        // and the handlers dropped before the lesson is completed.
        if (inTutorial)
        {
            if (stageid == LevelID)
            {
                Destroy(fingerInstanceLeft);
                Destroy(fingerInstanceRight);
                Destroy(leftTouchFX);
                Destroy(rightTouchFX);

                leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);
                rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(true);

                finishTutorialPhase = 2;

                FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
                FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
                CompleteTutorial();
            }
        }
    }

    /// <summary>
    /// At the start of the tutorial stage the motors are frozen and the interlude overlay fades
    /// out.
    /// </summary>
    private void BattleController_OnStageStart(int phase) {
        if(SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID){
            leftFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(false);
            rightFlipper.GetComponent<FlipperPhysicalLogic>().EnableMotor(false);

            StartCoroutine(fadeout());
        }
    }

    private IEnumerator fadeout(){
        // The fade waits until no chat dialog is running, so it never cuts into one.
        yield return new WaitWhile(() => {
            return Singleton<DialogEventManager>.Instance.inChat;
        });

        // Fades the interlude alpha to 0 over 1 second, independent of time scale. WaitForSeconds
        // below uses scaled time, so under slow motion the overlay is hidden later than the fade
        // ends.
        Singleton<UIGlobalCanvas>.Instance.uiInterlude.fader.CrossFadeAlpha(0, 1, true);

        yield return new WaitForSeconds(1f);

        Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.SetActive(false);
    }

    #endregion
}

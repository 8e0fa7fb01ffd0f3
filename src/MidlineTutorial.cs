/*
 * Runs a flipper tutorial that waits for the player to press both flippers together. When the
 * level enters phase 3, a coroutine widens every flipper's partner-wait window and blocks input.
 * It shows mentor dialog, moves a grounded ball in front of the ship during the cinematic, then
 * slows time and marks the bottom corners with touch effects. Once the dialog closes, input
 * returns and flipper events are watched: a both-flipper press praises and completes, and two
 * single presses complete without praise. Phase 4 or the stage finishing also completes, and
 * CompleteTutorial puts the saved wait value back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MidlineTutorial : TutorialComponent
{
    public GameObject fingerPrefabDownwards;
    public GameObject touchFX;
    private GameObject leftTouchFX, rightTouchFX;
    /// <summary>
    /// Filled once in Awake. The first entry supplies the wait value that is restored afterwards.
    /// </summary>
    private FlipperPhysicalLogic[] flippers;
    private GameObject leftFlipper, rightFlipper;

    private Vector3 ballPos_tutor1;
    private Vector3 balldir_tutor1;

    /// <summary>
    /// defaultWaitFrame keeps 0 until MidlineFlipTutorial copies the first flipper's
    /// maxWaitForPartnerFrame into it.
    /// </summary>
    private int finishTutorialPhase = 0, defaultWaitFrame;
    /// <summary>
    /// overrideWaitFrame is written into every flipper's maxWaitForPartnerFrame while the tutorial
    /// runs.
    /// </summary>
    public int trigAnimID = 3, overrideWaitFrame = 10;
    public Vector3 ui_circle_r_offset, ui_circle_l_offset;
    private int maxTutorialPhase = 3;
    public float ui_circle_scale = 1f, ui_finger_scale = 0.3f;

    private void Awake()
    {
        // Awake runs before OnEnable, so the array exists when OnEnable sorts the flippers by
        // slot.
        flippers = FindObjectsOfType<FlipperPhysicalLogic>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Init;

        BattleController.OnStageFinished += BattleController_OnStageFinished;

        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;

        foreach (var flipper in flippers)
        {
            // Flippers in any other slot are ignored. If two share a slot, the later one in the
            // array wins.
            if (flipper.slot == ShipItemSlot.left)
                leftFlipper = flipper.gameObject;
            else if (flipper.slot == ShipItemSlot.right)
                rightFlipper = flipper.gameObject;
        }
    }

    void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        if (level.LevelID == LevelID && phase == 3)
        {
            EnterTutorial();
        }

        // Phase 4 ends the tutorial by force. The flipper handlers are removed first so that a
        // late press cannot start the praise after completion.
        if (level.LevelID == LevelID && phase == 4)
        {
            finishTutorialPhase = 2;
            FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
            FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
            CompleteTutorial();
        }
    }

    override protected void OnDisable()
    {
        base.OnDisable();

        BattleController.OnBattleBegan -= Init;

        BattleController.OnStageFinished -= BattleController_OnStageFinished;

        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;

        FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    /// <summary>
    /// If the midline flag is already set, the component turns itself off. Otherwise the flag is
    /// saved as true at battle start, so an interrupted tutorial still counts as seen. Destroy is
    /// deferred, so the flag line runs in both cases.
    /// </summary>
    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            this.enabled = false;
            Destroy(this);
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.midline = true;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.midline;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(MidlineFlipTutorial());
    }

    protected IEnumerator MidlineFlipTutorial()
    {
        // Needs at least one flipper. An empty array throws here.
        defaultWaitFrame = flippers[0].maxWaitForPartnerFrame;
        foreach (var flipper in flippers)
        {
            flipper.maxWaitForPartnerFrame = overrideWaitFrame;
        }

        // Input stays blocked until the last step of this coroutine.
        SingleInstance<InputController>.Instance.canInput = false;
        //Say dialog
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(1);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            speaker = CharacterAvatar.Mentor,
            content = Singleton<TextDatabase>.Instance.dialogData.tutorial_aimTutorial_midlineKick
        }, true, true, false);


        ///////slow mo tutorial///////
        //wait for cinematic to start
        yield return new WaitUntil(() =>
        {
            return SingleInstance<BattleController>.Instance.InCinematic;
        });

        // Real-time wait, so it lasts one second whatever the time scale.
        yield return new WaitForSecondsRealtime(1);
        // A grounded ball is moved to the ship's x, one unit lower in z, keeping its own height.
        if (SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround)
        {
            SingleInstance<BattleController>.Instance.MainBall.transform.position = new Vector3(SingleInstance<BattleController>.Instance.ShipStim.transform.position.x,
                SingleInstance<BattleController>.Instance.MainBall.transform.position.y,
                SingleInstance<BattleController>.Instance.ShipStim.transform.position.z - 1);
        }

        //wait until cinematic ends
        yield return new WaitWhile(() =>
        {
            return SingleInstance<BattleController>.Instance.InCinematic;
        });


        // The screen mask and focus circle are shown only if the ball is still on the ground after
        // the cinematic.
        if (SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround)
        {
            SingleInstance<UITutorialScreenMask>.Instance.Show();
            SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, Camera.main.WorldToScreenPoint(SingleInstance<BattleController>.Instance.MainBall.transform.position), 512);
        }
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.5f);

        /////` say dialog
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(4);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            speaker = CharacterAvatar.Mentor,
            content = Singleton<TextDatabase>.Instance.dialogData.tutorial_aimTutorial_midline2
        }, true, true, false);

        // Two touch effects are parented to the battle UI without keeping world position, so their
        // layout comes from the UI canvas.
        leftTouchFX = Instantiate(touchFX);
        rightTouchFX = Instantiate(touchFX);
        leftTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rightTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rightTouchFX.transform.localScale = Vector3.one * 0.9f;
        leftTouchFX.transform.localScale = Vector3.one * 0.9f;
        // Puts each effect's centre 0.51 of its own size in from the left or right edge and the
        // bottom edge. For a rect with xMin -540 and an effect width of 200, the x value is -540 +
        // 102 = -438.
        leftTouchFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMin + leftTouchFX.GetComponent<RectTransform>().rect.width * 0.51f,
                                                                                 SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + leftTouchFX.GetComponent<RectTransform>().rect.height * 0.51f);
        rightTouchFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMax - rightTouchFX.GetComponent<RectTransform>().rect.width * 0.51f,
                                                                                 SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + rightTouchFX.GetComponent<RectTransform>().rect.height * 0.51f);
        // Slow motion, the mask and the focus circle stay until the mentor dialog closes.
        yield return new WaitWhile(() =>
        {
            return Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing;
        });
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, default, 512);

        // The press handlers are attached only now, so presses before the dialog closes never
        // count.
        FlipperPhysicalLogic.OnBothFlippersPressed += Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed += ReHitBall_OnSingleFlippersPressed;
        SingleInstance<InputController>.Instance.canInput = true;
    }

    /// <summary>
    /// Shows the reminder line once. The single yield only lets StopCoroutine cancel it cleanly.
    /// </summary>
    protected IEnumerator MidlineReTutor()
    {
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            speaker = CharacterAvatar.Mentor,
            content = Singleton<TextDatabase>.Instance.dialogData.tutorial_aimTutorial_emphasize
        }, true, true, false);
        yield return null;
    }

    /// <summary>
    /// Completion waits until the praise dialog is closed.
    /// </summary>
    protected IEnumerator MidlinePraise()
    {
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData()
        {
            speaker = CharacterAvatar.Mentor,
            content = Singleton<TextDatabase>.Instance.dialogData.tutorial_goodjob
        }, true, true, false);
        yield return new WaitWhile(() =>
        {
            return Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing;
        });
        CompleteTutorial();
    }

    int singlePressCount = 0;
    Coroutine midlineRetutorCoroutine;
    /// <summary>
    /// Each single press restarts the reminder. The first press only reminds, and the second press
    /// unhooks both handlers and completes without praise.
    /// </summary>
    public void ReHitBall_OnSingleFlippersPressed()
    {
        singlePressCount++;

        if (midlineRetutorCoroutine != null)
        {
            StopCoroutine(midlineRetutorCoroutine);
        }

        midlineRetutorCoroutine = StartCoroutine(MidlineReTutor());

        if (singlePressCount >= 2)
        {
            FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
            FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
            CompleteTutorial();
        }
    }

    /// <summary>
    /// The effects are destroyed and the handlers removed at once, so further presses do nothing
    /// while the praise dialog plays and calls CompleteTutorial.
    /// </summary>
    public void Praise_OnBothFlippersPressed()
    {
        Destroy(leftTouchFX);
        Destroy(rightTouchFX);

        StartCoroutine(MidlinePraise());
        finishTutorialPhase = 2;
        FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
        FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
    }

    /// <summary>
    /// May run more than once, for example after praise and then at phase 4. Every step here
    /// tolerates that, and destroyed effects compare equal to null.
    /// </summary>
    override public void CompleteTutorial()
    {
        base.CompleteTutorial();

        if (leftTouchFX != null)
        {
            Destroy(leftTouchFX);
        }

        if (rightTouchFX != null)
        {
            Destroy(rightTouchFX);
        }

        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();

        //resume indicator
        foreach (var o in FindObjectsOfType<FlipperBallDirectionIndicator>())
        {
            o.Unpause();
        }

        // Writes back the value read from the first flipper, or 0 if the coroutine never started.
        foreach (var flipper in flippers)
        {
            flipper.maxWaitForPartnerFrame = defaultWaitFrame;
        }
    }

    void BattleController_OnStageFinished(int stageid)
    {
        // Any finished stage whose id matches this level ends the tutorial the same way phase 4
        // does.
        if (stageid == LevelID)

        {
            finishTutorialPhase = 2;
            FlipperPhysicalLogic.OnBothFlippersPressed -= Praise_OnBothFlippersPressed;
            FlipperPhysicalLogic.OnSingleFlippersPressed -= ReHitBall_OnSingleFlippersPressed;
            CompleteTutorial();
        }
    }
}

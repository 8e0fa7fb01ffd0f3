/*
 * Teaches the two flippers in one level. When the focus3Zombies camera focus fires and the save
 * has no flipper flag, it sets that flag, plays two dialogs, shows touch effects at both bottom
 * corners and switches both flippers on. Presses are then counted per side, and the tutorial
 * completes once each side reaches four presses or the level enters phase 3. Both flippers are
 * found in OnEnable and switched off on the first stage change.
 */
using System.Collections;
using UnityEngine;
using PELSARA;

/// <summary>
/// 彈球控制教學
/// </summary>
[AddComponentMenu("PELSARA/Level/Tutorial/Flipper")]
public class FlipperTutorial : TutorialComponent
{
    /// <summary>
    /// Completion needs targetTouchNum + 1 presses per side, so the default 3 means four presses on
    /// each flipper.
    /// </summary>
    private int targetTouchNum = 3;
    public FocusPropCinematic focus3Zombies;

    public GameObject box;
    public GameObject touchFX;
    private UI_gameplay_hint_button leftTouchFX;
    private UI_gameplay_hint_button rightTouchFX;


    public Vector2 leftTouchPos;
    public Vector2 rightToughPos;
    private int leftTouchCount = 0;
    private int rightTouchCount = 0;
    
    private GameObject leftFlipper;
    private GameObject rightFlipper;

    /// <summary>
    /// Set only after the coroutine has shown the effects and enabled the flippers; presses before
    /// that are not counted.
    /// </summary>
    private bool passedDoubleFx = false;

    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Init;
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        FlipperPhysicalLogic.OnFlipperPressed += HandleOnFlipperPressed;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        focus3Zombies.OnCameraFocused.AddListener(OnCameraFocus);

        // Assigns flippers by slot. One whose slot is neither left nor right is skipped, and a
        // field stays null if no flipper matches it.
        foreach (FlipperPhysicalLogic flipper in GameObject.FindObjectsOfType<FlipperPhysicalLogic>())
        {
            if (flipper.slot == ShipItemSlot.left)
            {
                leftFlipper = flipper.gameObject;
            }
            else if (flipper.slot == ShipItemSlot.right)
            {
                rightFlipper = flipper.gameObject;
            }
        }
    }

    /// <summary>
    /// Removes its own subscription, so the flippers are switched off only on the first stage
    /// change.
    /// </summary>
    private void BattleController_OnEnterNextStage(int obj)
    {
        leftFlipper.GetComponent<FlipperPhysicalLogic>().SetActive(false);
        rightFlipper.GetComponent<FlipperPhysicalLogic>().SetActive(false);

        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
    }

    private void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        // Reaching phase 3 of this level finishes the tutorial even if the press counts were not
        // met.
        if (level.LevelID == LevelID && phase == 3)
        {
            LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
            CompleteTutorial();
        }
    }

    void OnCameraFocus()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer) == false)
        {
            EnterTutorial();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        BattleController.OnBattleBegan -= Init;
        FlipperPhysicalLogic.OnFlipperPressed -= HandleOnFlipperPressed;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        focus3Zombies.OnCameraFocused.RemoveListener(OnCameraFocus);
    }

    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.flipper;
    }

    /// <summary>
    /// Replaces the base entry without calling it. It refuses while another tutorial runs, records
    /// the start time only on the first entry, and saves the flipper flag right away, before the
    /// lesson plays.
    /// </summary>
    public override void EnterTutorial()
    {
        if (inAnotherTutorial)
        {
            return;
        }

        if (inTutorial == false)
        {
            inTutorial = true;
            enterTutorialTime = Time.realtimeSinceStartup;
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.flipper = true;
        StartCoroutine(TutorialCoroutine());
    }


    protected override IEnumerator TutorialCoroutine()
    {
        SingleInstance<InputController>.Instance.canInput = false;
        yield return new WaitForSeconds(.5f);
        Singleton<DialogEventManager>.Instance.StartChat("c1_d2b", false, false, 1);
        // The first dialog is not awaited; only a running cinematic delays the second one.
        yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InCinematic);
        Singleton<DialogEventManager>.Instance.StartChat("c1_d2c", false, false, 4);
        // Without a touchFX prefab no effects are shown, but the flippers still activate.
        if (touchFX != null)
        {
            SpawnSingleTouchFX(true, ref leftTouchFX, true);
            SpawnSingleTouchFX(false, ref rightTouchFX, true);
        }

        leftFlipper.GetComponent<FlipperPhysicalLogic>().SetActive(true);
        rightFlipper.GetComponent<FlipperPhysicalLogic>().SetActive(true);
        SingleInstance<InputController>.Instance.canInput = true;

        passedDoubleFx = true;
    }

    public override void CompleteTutorial()
    {
        // Stops the lesson coroutine so it cannot re-enable input or flippers after completion.
        StopAllCoroutines();
        if (leftTouchFX != null)
        {
            GameObject.Destroy(leftTouchFX.gameObject);
        }

        if (rightTouchFX != null)
        {
            GameObject.Destroy(rightTouchFX.gameObject);
        }

        base.CompleteTutorial();
    }

    /// <summary>
    /// Instantiates one effect under the battle UI and places it 51% of its own size inside the
    /// bottom-left or bottom-right corner. It then stores the effect in the field for that side.
    /// </summary>
    void SpawnSingleTouchFX(bool left, ref UI_gameplay_hint_button fx, bool loop)
    {
        GameObject instance = GameObject.Instantiate(touchFX);
        RectTransform instanceRT = instance.GetComponent<RectTransform>();
                
        instance.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
        instance.transform.localScale = Vector3.one * 0.9f;

       
        if (left)
        {
            instanceRT.anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMin + instanceRT.rect.width * 0.51f, SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + instanceRT.rect.height * 0.51f);
            leftTouchFX = instance.GetComponent<UI_gameplay_hint_button>();
        }
        else
        {
            instanceRT.anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMax - instanceRT.rect.width * 0.51f, SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + instanceRT.rect.height * 0.51f);
            rightTouchFX = instance.GetComponent<UI_gameplay_hint_button>();
        }
    }

    private void HandleOnFlipperPressed(FlipperPhysicalLogic sender, ShipItemSlot slot)
    {
        // Any counted press takes both effects out of auto mode, then updates the count and press
        // animation for that side. Example: 4 left and 3 right presses keep the tutorial running;
        // the fourth right press completes it.
        if (passedDoubleFx && inTutorial)
        {
            if (leftTouchFX != null) leftTouchFX.ExitAutoMode();
            if (rightTouchFX != null) rightTouchFX.ExitAutoMode();
            if (slot == ShipItemSlot.left)
            {
                leftTouchCount++;
                if (leftTouchFX != null) leftTouchFX.Press();
            }
            else if (slot == ShipItemSlot.right)
            {
                rightTouchCount++;
                if (rightTouchFX != null) rightTouchFX.Press();
            }

            if (leftTouchCount >= targetTouchNum + 1 && rightTouchCount >= targetTouchNum + 1)
            {
                CompleteTutorial();
            }
        }
    }
}

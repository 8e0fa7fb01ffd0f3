/*
 * Runs a scripted element lesson in one level, made of an intro dialogue and a series of "pick the
 * right hero" tests. When a battle begins, Init either removes the component because the save
 * already has the element flag, or sets that flag and caches the skill and reload buttons.
 * Entering phase 1 of the matching level plays the intro over the main element graph, then swaps
 * it for the side graph. Phases 1 to 3 each pick a target element and reopen the zombie trigger.
 * StartSelectHeroTest freezes play and waits until the current hero is strong against that
 * element.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ElementTutorial : TutorialComponent
{
    public GameObject ui_elementGraph_main;
    public GameObject ui_elementGraph_side;
    public ElementType[] targetElements;
    public SpecificedTargetTrigger zombieTrigger;
    public GameObject zombieBlocker;

    /// <summary>
    /// Holds the most recently instantiated graph. TutorialCoroutine destroys it before creating
    /// the side graph, and it is destroyed again after the last test.
    /// </summary>
    GameObject ui_elementGraphInstance = null;
    ElementType targetElement;

    BattleButtonSkill buttonSkill;
    BattleButtonReload buttonReload;

    public float startSelectHeroTestDelay;
    /// <summary>
    /// Incremented at the start of each SelectCorrectHeroTest. A value of 1 selects the first-time
    /// dialogue, and reaching targetElements.Length marks the final test.
    /// </summary>
    int testCount = 0;
    public float focusMaskSize = 256;
    /// <summary>
    /// Countdown in unscaled seconds, consumed by WaitForTimeout and reset to the requested delay
    /// at the start of each test.
    /// </summary>
    float waitTimer = 2f;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += StartTutorial_OnEnterPhase;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= StartTutorial_OnEnterPhase;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        // The result comes from the current player's save, not from the player argument.
        return GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.element;
    }

    public override void Init()
    {
        if (CheckPlayerProgress (GlobalGameController.Instance.CurrentPlayer)) {
            this.enabled = false;
            Destroy (this);
            return;
        } else {
            // The flag is written at Init, before any of the lesson plays, so the lesson counts as
            // seen from this point on.
            GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.element = true;
            buttonReload = BattleUILogic.Instance.battleButtonReload;
            buttonSkill = BattleUILogic.Instance.battleButtonSkill;

        }
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        // The coroutine starts only if the base call left inTutorial set.
        if(inTutorial)
            StartCoroutine(TutorialCoroutine());
    }

    public void StartSelectHeroTest()
    {
        zombieTrigger.gameObject.SetActive(false);
        zombieBlocker.SetActive (true);

        if(this.enabled)
            StartCoroutine(SelectCorrectHeroTest(startSelectHeroTestDelay));
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // Every hero in the sequence gets a health lock of 0.1. CompleteTutorial resets it to -1.
        foreach (Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            hero.MyGameObject.GetComponent<DamagableHeroLogic> ().lockHealthThreshold = 0.1f;
        BattleController.Instance.canSwitchHero = false;

        UITutorialScreenMask.Instance.Show();
        InputController.Instance.canInput = false;

        ShowElementGraph(true);
        // The main graph stays on screen until this dialogue finishes.
        yield return DialogEventManager.Instance.ChatCoroutine("c2_d4a", true, false, 1);

        if (ui_elementGraphInstance != null)
            Destroy(ui_elementGraphInstance);

        // The side graph replaces the main one and stays up until the final test ends.
        ShowElementGraph(false);

        UITutorialScreenMask.Instance.Hide();
        // Input and hero switching are left disabled here. SelectCorrectHeroTest turns them back
        // on.
        PinballUtility.Instance.StopSlowMotion();
    }

    IEnumerator SelectCorrectHeroTest(float delay)
    {
        testCount++;

        waitTimer = delay;
        // The delay counts unscaled time, so it still elapses if slow motion is active.
        yield return new WaitUntil(WaitForTimeout);

        BattleController.Instance.RetrieveBall(BattleController.Instance.MainBall, true, true);
        InputController.Instance.canInput = false;

        // Putting the mask one index below the hero panel keeps the hero panel drawn above the
        // mask, so heroes can still be tapped.
        UITutorialScreenMask.Instance.transform.SetSiblingIndex(BattleUILogic.Instance.heroPanel.GetSiblingIndex() - 1);
        UITutorialScreenMask.Instance.Show();

        float timer = 1f;
        yield return new WaitUntil(() =>
        {
            if (timer <= 0f) return true;
            timer -= Time.unscaledDeltaTime;
            return false;
        });

        // Focuses two units above the first living zombie, converted to screen space. This needs
        // at least one living zombie in the current stage.
        var focusPosition = BattleController.Instance.CurrentStage.alivedZombies[0].transform.position + Vector3.up * 2;
        focusPosition = Camera.main.WorldToScreenPoint(focusPosition);
        BattleUILogic.Instance.ScreenFocusMask(true, focusPosition, focusMaskSize);

        PinballUtility.Instance.SlowMotionInstant(0f, 1e13f);

        // Only the first test plays the full dialogue. Later tests use the short hint below.
        if (testCount == 1)
            yield return DialogEventManager.Instance.ChatCoroutine("c2_d4b", false, false, 4);

        // From the second test on, the hint appears only if the current hero is not already a
        // correct pick. It is moved last so it draws on top.
        if (testCount > 1 && !WaitForSelectCorrectHero())
        {
            dialog = DialogManager.Instance.HeroIconFastDialog(0, TextDatabase.Instance.dialogData.tutorial_element_selectHero, 2f, 999f);
            dialog.transform.SetAsLastSibling();
        }

        // Switching is enabled only now, because the wait below can only be met by changing
        // heroes.
        BattleController.Instance.canSwitchHero = true;
        yield return new WaitUntil(WaitForSelectCorrectHero);

        if (dialog != null)
        {
            dialog.FinishDialog();
            dialog = null;
        }

        UIGlobalCanvas.Instance.uiMentor.InGameSay(new SingleDialogData
        {
            speaker = CharacterAvatar.Mentor,
            content = TextDatabase.Instance.dialogData.tutorial_element_praise
        }, true, true, false, 0.2f, 999f, -1f, Extent.none);

        // The mask and input stay locked until the mentor's praise has closed.
        yield return new WaitUntil(() => !UIGlobalCanvas.Instance.uiMentor.isShowing);

        UITutorialScreenMask.Instance.Hide();
        BattleUILogic.Instance.ScreenFocusMask(false, new Vector2(), 512f);
        InputController.Instance.canInput = true;

        // Example: with three target elements, tests 1 and 2 keep the buttons hidden, and the
        // third test restores them and removes the graph.
        if (testCount >= targetElements.Length)
        {
            buttonSkill.forceHidden = false;
            buttonReload.forceHidden = false;
            if (ui_elementGraphInstance != null)
                Destroy(ui_elementGraphInstance.gameObject);
        }
    }

    bool WaitForSelectCorrectHero()
    {
        ElementType current = GlobalGameController.Instance.CurrentPlayer.CurrentHero.Element;
        // Only a strong relation passes. Any other relation keeps the wait going.
        if (ElementRelation.GetElementRelation(current, targetElement) == Relation.strong)
            return true;
        return false;
    }

    bool WaitForTimeoutOrTapScreen()
    {
        if (waitTimer <= 0f || Input.GetMouseButtonDown(0))
            return true;
        waitTimer -= Time.unscaledDeltaTime;
        return false;
    }

    bool WaitForTimeout()
    {
        if (waitTimer <= 0f)
            return true;
        waitTimer -= Time.unscaledDeltaTime;
        return false;
    }

    void StartTutorial_OnEnterPhase(LevelLogic level, int phase)
    {
        if (level.LevelID == LevelID)
        {
            if (phase == 1)
                EnterTutorial();
            
            if (phase <= 3)
            {
                InputController.Instance.canInput = false;
                zombieTrigger.gameObject.SetActive(true);
                zombieBlocker.SetActive(false);
                // Phase p uses targetElements[p - 1], so phases 1 to 3 need at least three
                // entries. Phase 1 both starts the intro and sets up the first test.
                targetElement = targetElements[phase - 1];
            }
            
            if (phase == 4) // 階段完成，沒有剩餘測試，禁止使用加成球
            {
                zombieBlocker.SetActive(false);
                BattleController.Instance.enableCannonBonus = false;
            }
        }
    }

    public override void CompleteTutorial()
    {
        // Re-enables the cannon bonus that phase 4 turned off, and clears the health lock set at
        // the start.
        BattleController.Instance.enableCannonBonus = true;
        foreach (Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            hero.MyGameObject.GetComponent<DamagableHeroLogic> ().lockHealthThreshold = -1;

        base.CompleteTutorial();
    }

    void ShowElementGraph(bool mainGraph)
    {
        buttonReload.forceHidden = true;
        buttonSkill.forceHidden = true;
        // With worldPositionStays set to false, the graph keeps its prefab-local layout under the
        // battle UI.
        ui_elementGraphInstance = Instantiate((mainGraph) ? ui_elementGraph_main : ui_elementGraph_side);
        ui_elementGraphInstance.transform.SetParent(BattleUILogic.Instance.transform.transform, false);
    }
}

/*
 * Plays a one-time energy lesson at phase 1 of its level. Battle start runs Init and, if the
 * lesson can run, blocks input right away. Phase 1 runs Init again and enters the lesson. The
 * coroutine marks the save, waits one second, darkens the screen and moves the mask to the top,
 * then focuses on focusEnergy, freezes play and plays a dialogue. CompleteTutorial undoes each of
 * those steps. The mask's original sibling index is shared between the two through a field.
 */
using UnityEngine;
using System.Collections;

public class EnergyTutorial : TutorialComponent
{
    public GameObject fingerSmallPrefab;
    public GameObject focusEnergy;
    public Vector3 fingerScale = new Vector3(0.5f, 0.5f, 1);
    GameObject fingerInstance;
    public Vector3 fingerOffset;

    /// <summary>
    /// Original sibling index of the mask, recorded in the coroutine so CompleteTutorial can put
    /// the mask back in place.
    /// </summary>
    int index;

    protected override void OnEnable()
    {
        base.OnEnable();
        LevelLogic.OnEnterPhase += OnEnterPhase;
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    void BattleController_OnBattleBegan()
    {
        Init();
        if (CanEnterTutorial())
        {
            // Input stays blocked from battle start until CompleteTutorial re-enables it.
            InputController.Instance.canInput = false;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        LevelLogic.OnEnterPhase -= OnEnterPhase;
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    protected override bool CanEnterTutorial()
    {
        // 可以開始進 tutorial 情況 : 
        // 1. 該 Tutorial 有被 init 到
        // 2. 符合 Base 的條件判斷
        // 3. 目前這一關 = Tutorial 執行的那關
        if (!initialized)
            return false;
        if (!base.CanEnterTutorial())
            return false;
        // Besides the base check, the lesson runs only when the current stage is this tutorial's
        // level.
        return BattleController.Instance.CurrentStage.LevelID == LevelID;
    }

    void OnEnterPhase(LevelLogic ll, int phase)
    {
        if(phase == 1)
        {
            Init();
            if (!CanEnterTutorial()) return;
            EnterTutorial();
        }
    }

    public override void Init()
    {
        if (this.CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer))
        {
            this.enabled = false;
            Destroy(this);
        }
        else
        {
            // When the flag is already set, the component is destroyed and initialized stays
            // false, so CanEnterTutorial rejects it.
            this.initialized = true;
        }
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.energy;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // The flag is saved before the one-second wait, so the lesson counts as done even if it is
        // cut short.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.energy = true;

        yield return new WaitForSeconds(1f);

        UITutorialScreenMask.Instance.darkMask = true;
        UITutorialScreenMask.Instance.Show();

        // The index must be read before SetAsLastSibling changes it.
        index = UITutorialScreenMask.Instance.transform.GetSiblingIndex();
        UITutorialScreenMask.Instance.transform.SetAsLastSibling();

        BattleUILogic.Instance.ScreenFocusMask(true, Camera.main.WorldToScreenPoint(focusEnergy.transform.position), 300);
        PinballUtility.Instance.SlowMotionInstant(0f, 1e13f);

        yield return DialogEventManager.Instance.ChatCoroutine("c1_d13", false, false, 1);

        CompleteTutorial();
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        InputController.Instance.canInput = true;
        PinballUtility.Instance.StopSlowMotion();

        // Restores the mask's position before hiding it and clearing darkMask.
        UITutorialScreenMask.Instance.transform.SetSiblingIndex(index);
        UITutorialScreenMask.Instance.Hide();
        UITutorialScreenMask.Instance.darkMask = false;
        BattleUILogic.Instance.ScreenFocusMask(false, new Vector2(), 512f);

        if (dialog != null)
            dialog.FinishDialog();
    }
}

/*
 * Runs a one-time hero-introduction step at the start of phase 1 on the stage whose ID matches
 * LevelID. Init either destroys the component, when the save's clownIntro flag is already set, or
 * sets that flag and blocks input for the battle start. Entering the tutorial waits one second,
 * then switches to the hero with ID 10003 if it is present and not already chosen. The switch
 * shows that hero's icon dialog for four real-time seconds. CompleteTutorial always restores
 * input, even when no switch happened.
 */
using UnityEngine;
using System.Collections;

public class ClownIntroTutorial : TutorialComponent
{
    private int clownOrder;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
    }

    public override void Init()
    {
        base.Init();

        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }

        // The flag is written when the battle begins, before the lesson runs, so this intro is
        // offered only once per save.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.clownIntro = true;

        // Input stays blocked until ChangeHero switches heroes or CompleteTutorial runs.
        SingleInstance<InputController>.Instance.canInput = false;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.clownIntro;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    #region Event Handler

    void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID)
        {
            if (phase == 1)
            {
                EnterTutorial();
            }
        }
    }

    protected override IEnumerator TutorialCoroutine()
    {
        inTutorial = true;       
        yield return new WaitForSeconds(1f);
        StartCoroutine(ChangeHero());
    }

    private IEnumerator ChangeHero()
    {
        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        clownOrder = heroSequence.CurrentOrder;
        // Scans the whole list, so every entry with this ID is checked. When the matching hero is
        // already current, no dialog is shown.
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            if (heroSequence.heros[i].ID == 10003)
            {
                if (heroSequence.CurrentOrder != i)
                {
                    heroSequence.ChooseHero(i);
                    clownOrder = i;
                    dialog = Singleton<DialogManager>.Instance.HeroIconFastDialog(clownOrder, Singleton<TextDatabase>.Instance.dialogData.tutorial_clown, 0.2f, 999f);
                    SingleInstance<InputController>.Instance.canInput = true;
                    // Real-time wait, so the dialog time is the same whatever time scale slow
                    // motion has set.
                    yield return new WaitForSecondsRealtime(4f);
                    dialog.FinishDialog();
                }
            }
        }
        CompleteTutorial();
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        // Restores input here too, because no switch takes place when the hero is missing or
        // already chosen.
        SingleInstance<InputController>.Instance.canInput = true;
    }
    #endregion
}

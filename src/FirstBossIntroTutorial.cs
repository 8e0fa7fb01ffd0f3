/*
 * Introduces the first boss once per save. Init destroys the component if the bossIntro flag is
 * set. EnterTutorial then waits until no chat or cinematic is running, freezes play, shows the
 * mask and a mentor message, and blocks hero switching. After the message closes, the boss HP bar
 * is lifted above the mask for two unscaled seconds. CompleteTutorial then returns the bar to the
 * top panel, saves the flag and restores play.
 */
using UnityEngine;
using System.Collections;

public class FirstBossIntroTutorial : TutorialComponent
{
    public override void Init()
    {
        if (this.CheckPlayerProgress(GlobalGameController.Instance.CurrentPlayer))
        {
            this.enabled = false;
            Destroy(this);
        }
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.bossIntro;
    }

    public override void EnterTutorial()
    {
        if (!CanEnterTutorial()) return;
        
        base.EnterTutorial();
        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        yield return new WaitUntil(() => !DialogEventManager.Instance.inChat && !BattleController.Instance.InCinematic);
        // Short scaled-time pause after any chat or cinematic ends, before freezing play.
        yield return new WaitForSeconds(0.2f);

        PinballUtility.Instance.SlowMotionInstant(0f, 1e13f);
        UITutorialScreenMask.Instance.Show();
        BattleController.Instance.canSwitchHero = false;

        UIGlobalCanvas.Instance.uiMentor.Say(new SingleDialogData
        {
            speaker = CharacterAvatar.Mentor,
            content = TextDatabase.Instance.dialogData.tutorial_firstTimeMeetBoss
        }, true, true, true, false, 0.2f, 999f, -1f, Extent.none);

        yield return new WaitWhile(() => UIGlobalCanvas.Instance.uiMentor.isShowing);

        GameObject bossHpBar = BattleUILogic.Instance.BossHpBarUIInstance;
        if (bossHpBar != null)
        {
            bossHpBar.transform.SetParent(BattleUILogic.Instance.transform);
            // Index plus one places the bar directly after the mask under the same parent, so it
            // draws above the dark overlay.
            int index = UITutorialScreenMask.Instance.transform.GetSiblingIndex() + 1;
            bossHpBar.transform.SetSiblingIndex(index);
        }

        // Counted in unscaled time because play is frozen here.
        float timer = 2f;
        yield return new WaitUntil(() =>
        {
            if (timer <= 0f)
                return true;
            timer -= Time.unscaledDeltaTime;
            return false;
        });
        
        CompleteTutorial();
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        GameObject bossHpBar = BattleUILogic.Instance.BossHpBarUIInstance;
        // Returns the bar to its normal panel, whether or not the coroutine moved it.
        if (bossHpBar != null)
            bossHpBar.transform.SetParent(BattleUILogic.Instance.topPanel);
        
        UITutorialScreenMask.Instance.Hide();
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.bossIntro = true;

        PinballUtility.Instance.StopSlowMotion();
        BattleController.Instance.canSwitchHero = true;

        if (dialog != null)
            dialog.FinishDialog();
    }
}

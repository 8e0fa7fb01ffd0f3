/*
 * Teaches the ultimate skill on its level. On battle start, Init either retires the component if
 * the save already has the skill flag, or forces the meteor skill onto hero 10001 and binds the
 * skill button. Entering phase 1 of this level and then the pinball landing arm the trigger. The
 * next energy gain that covers the skill's cost starts TutorialCoroutine, which pauses play,
 * spotlights the button and waits for a press. The first finished skill then completes the
 * tutorial and saves the flag.
 */
using System.Collections;
using UnityEngine;

public class UltimateTutorial : TutorialComponent
{
	public GameObject fingerPrefab;

	private bool skillPressed = false;

	[Header ("Animation Param")]
	public int trigAnimID = 3;
	private GameObject fingerInstance;

	public Vector2 fingerPostion;

	private BattleButtonSkill button;
	
	protected override void OnEnable ()
	{
		base.OnEnable ();
		BattleController.OnBattleBegan += Init;
		Player.OnPlayerAddEnergy += HandleOnPlayerAddEnergy;
		BattleButtonSkill.OnSkillButtonClicked += HandleOnButtonClicked;
		UltimateSkill.OnSkillFinished += Skill_OnSkillFinished;
		PinballPhysicalLogic.OnLandOnground += PlayerStartToPlay;
		LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
	}

	/// <summary>
	/// Set once this level reports phase 1; together with a later landing, it arms the energy
	/// trigger.
	/// </summary>
	bool inTargetPhase = false;
	void LevelLogic_OnEnterPhase (LevelLogic ll, int phase)
	{
		if (ll.LevelID == LevelID && phase == 1) {
			inTargetPhase = true;
		}
	}

	void Skill_OnSkillFinished (UltimateSkill obj)
	{
		// Unsubscribes on the first finished skill whether or not the tutorial is running, so only
		// that one finish can complete it.
		UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;
		if (inTutorial) {
			StartCoroutine(SkillFinishCoroutine());
		}
	}

	IEnumerator SkillFinishCoroutine ()
	{
		yield return null;
		Singleton<DialogEventManager>.Instance.StartChat("c1_d14c", timeOut: 1);
		CompleteTutorial();
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		BattleController.OnBattleBegan -= Init;
		Player.OnPlayerAddEnergy -= HandleOnPlayerAddEnergy;
		BattleButtonSkill.OnSkillButtonClicked -= HandleOnButtonClicked;
		UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;
		PinballPhysicalLogic.OnLandOnground -= PlayerStartToPlay;
		LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
	}

	bool playerShouldBeReady = false;
	void PlayerStartToPlay (PinballPhysicalLogic ppl) {
		if (inTargetPhase) {
			playerShouldBeReady = true;
		}
	}

	protected override bool CanEnterTutorial ()
	{
		if (base.CanEnterTutorial() && !inTutorial) {
			return true;
		}
		return false;
	}

	public override void Init ()
	{
		if (CheckPlayerProgress (Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
			// If the skill is already learned, the level gets phase durations {1, 12} and the
			// component disables itself; OnDisable then drops its event subscriptions.
			this.GetComponent<LevelLogic> ().data.phaseDuration = new int[] { 1, 12 };
			base.enabled = false;
			return;
		}

		Hero targetHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find(x => x.ID == 10001 );

		if (targetHero != null) {
			targetHero.MyGameObject.GetComponent<HeroSpellCaster>().ForceSetSkill("UltimateSkill_Meteor", 1);
			SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill(targetHero);
		}
		button = SingleInstance<BattleUILogic>.Instance.battleButtonSkill;
    }

	public override bool CheckPlayerProgress (Player player)
	{
		return player.currentSave.tutorialData.skill;
	}

	public override void EnterTutorial ()
	{
		base.EnterTutorial ();
		StartCoroutine(TutorialCoroutine());
    }

	protected override IEnumerator TutorialCoroutine ()
	{
		// Jumps to phase 3 and keeps the button hidden for 3 seconds. Clicks during that wait are
		// ignored because afterPhase2ZombieComeOut is still false.
		SingleInstance<BattleController>.Instance.CurrentStage.EnterPhase (3);
        button.forceHidden = true;
        yield return new WaitForSeconds(3);
        afterPhase2ZombieComeOut = true;
        button.forceHidden = false;
        button.passedTutorial = true;
        button.gameObject.SetActive(true);
        button.Show();

		// The slow motion started here is ended by StopSlowMotion in HandleOnButtonClicked.
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant (0f, 1e13f);
        int bottomPanelSibling = SingleInstance<BattleUILogic>.Instance.botPanel.GetSiblingIndex();
        // The bottom panel is moved to first sibling during the first dialog, then put back at its
        // saved index before the mask is shown.
        SingleInstance<BattleUILogic>.Instance.botPanel.SetAsFirstSibling();
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d14a", showBtns: false, gameOnForce: true, timeOut: 1);

		fingerInstance = Instantiate (fingerPrefab);
		RectTransform rect = fingerInstance.GetComponent<RectTransform> ();
		rect.SetParent (button.transform, false);
		rect.localScale = Vector3.one * 0.7f;
		rect.anchoredPosition = Vector2.zero;
		rect.anchoredPosition += fingerPostion;
        fingerInstance.GetComponentInChildren<Animator>().SetInteger("trigAnim", trigAnimID);

        yield return null;

		SingleInstance<UITutorialScreenMask>.Instance.Show ();
        RectTransform buttonrect = button.GetComponent<RectTransform>();
        SingleInstance<BattleUILogic>.Instance.botPanel.SetSiblingIndex(bottomPanelSibling);
        // The focus centre is the button's world position minus its anchored offset plus half its
        // width, scaled by lossyScale.x. The focus size is 600.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask (true,  (Vector2)buttonrect.position - (buttonrect.anchoredPosition + Vector2.right * buttonrect.sizeDelta.x * 0.5f) * buttonrect.lossyScale.x, 600f);

		yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d14b", timeOut: 1);

		yield return new WaitUntil (() => skillPressed);
		//after pressed, forbid input for skill casting
		var heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
		UltimateSkill meteor = null;
		for (int c = 0; c < heros.Count; c++)
		{
		    if(heros[c].ID == 10001)
			{
				meteor = heros[c].MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
				meteor.CanInput = false;   
			}
			
		}
		yield return new WaitForSecondsRealtime(1);

		if (meteor != null) {
			meteor.CanInput = true;
		}
	}

	public override void CompleteTutorial ()
	{
		base.CompleteTutorial ();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.skill = true;
	}

	void HandleOnButtonClicked ()
	{
		if (inTutorial && afterPhase2ZombieComeOut) {
			skillPressed = true;

            Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();

            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
			SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false);
			if (fingerInstance != null)
				Destroy(fingerInstance);
		}
    }

    bool afterPhase2ZombieComeOut = false;
	void HandleOnPlayerAddEnergy(Player p, int energy)
	{
		// Requires that the tutorial is not already running and that the phase-1 landing has
		// happened.
		if (! CanEnterTutorial () || ! playerShouldBeReady) {
			return;
		}

		// Also requires this level, the skill flag unset and the energy tutorial already done. For
		// example, with an EnergyCost of 3, gains that bring energy to 2 do nothing, and the gain
		// that reaches 3 enters the tutorial.
		if( SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID &&
		   !CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer) &&
		   Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy
		  )
		{
            var skill = p.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
			if (p.CurrentEnergy >= skill.EnergyCost) {
				EnterTutorial();
			}
		}
	}

}

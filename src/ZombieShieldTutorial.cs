/*
 * Teaches how to hit shielded zombies. If the save's zShield flag is set, Init destroys the
 * component; otherwise it marks zShield in the save straight away. The first phase change of this
 * level starts a coroutine that waits for a cinematic, shows the intro line under slow motion,
 * then listens to shield and ballista hit events. The tutorial completes only after both a hit
 * past the shield and a ballista knock-down. The first blocked hit before a knock-down retrieves
 * the ball and shows a try-again line.
 */
using System.Collections;
using UnityEngine;

public class ZombieShieldTutorial : TutorialComponent
{
	private bool hitBack = false;
	private bool hitInAir = false;
	private bool knockedDown = false;

	protected override void OnEnable ()
	{
		base.OnEnable ();
		BattleController.OnBattleBegan += Init;
		LevelLogic.OnEnterPhase += HandleOnEnterPhase;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		BattleController.OnBattleBegan -= Init;
		LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
	}

	private void OnDestroy ()
	{
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock -= HandleOnShieldNotBlock;
	}

	public override void Init ()
	{
		base.Init ();
		if (CheckPlayerProgress (Singleton<GlobalGameController>.Instance.CurrentPlayer)) {
			base.enabled = false;
			Destroy(this);
			return;
		}
		// The flag is written as soon as Init passes, before the tutorial has run.
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.zShield = true;
	}

	void HandleOnEnterPhase (LevelLogic arg1, int arg2)
	{
		if (arg1.LevelID == LevelID) {
			// Any phase of this level triggers the tutorial, and unsubscribing here limits it to
			// one start.
			LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
			EnterTutorial();
		}
	}

	public override void EnterTutorial ()
	{
		base.EnterTutorial ();
		StartCoroutine(TutorialCoroutine());
	}

	protected override IEnumerator TutorialCoroutine ()
	{
		// Nothing after this line runs until inCinematic becomes true.
		yield return new WaitUntil(() => { return inCinematic; });

		// The slow motion started here is stopped once the mentor line has closed.
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 1e13f);

		Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(2);
		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.tutorial_zombie_shield_intro },
			_maxWait: 999f);

		yield return new WaitWhile(() => { return Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing; });

		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
			
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock += HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock += HandleOnShieldNotBlock;
	}

	void HandleOnShieldNotBlock (GameObject zombie)
	{
		// Only the first unblocked hit counts. It also drops the block listener, so a later block
		// no longer triggers a retry.
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock -= HandleOnShieldNotBlock;

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.tutorial_zombie_shield_back },
			_maxWait: 999f);

		hitBack = true;

		if (hitBack && hitInAir) {
			CompleteTutorial();
		}
	}

	void HandleOnShieldBlock (GameObject zombie)
	{
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;
		StartCoroutine(HandleOnShieldBlockCoroutine());
	}

	IEnumerator HandleOnShieldBlockCoroutine ()
	{
		// The one-frame wait lets a knock-down in the same frame set knockedDown first. In that
		// case no retry line is shown and the ball is not retrieved.
		yield return null;
		if (knockedDown) {
			yield break;
		}

		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.tutorial_tryagain },
			_maxWait: 999f);
		
		SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
	}

	void HandleKnockDownZombie (PinballPhysicalLogic physicalLogic, GameObject zombie, ref bool keepDefaultLogic)
	{
		// keepDefaultLogic is left as passed, so the game's own hit handling still runs.
		knockedDown = true;

		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;


		Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(
			Singleton<TextDatabase>.Instance.dialogData.zombieshield_good[0],
			_maxWait: 999f);

		hitInAir = true;
		if (hitBack && hitInAir) {
			CompleteTutorial();
		}
	}

	public override void CompleteTutorial ()
	{
		base.CompleteTutorial ();
		// Removing a handler that is not subscribed has no effect in C#, so these removals work
		// even after the handlers have unsubscribed themselves.
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= HandleKnockDownZombie;
		ShieldBallHitModifer.OnShieldBlock -= HandleOnShieldBlock;
		ShieldBallHitModifer.OnShieldNotBlock -= HandleOnShieldNotBlock;
	}

	public override bool CheckPlayerProgress (Player player)
	{
		return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.zShield;
	}
}

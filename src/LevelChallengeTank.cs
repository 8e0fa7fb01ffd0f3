/*
 * Gives every tenth eligible zombie a Tank effect when it activates. The counter starts at a
 * random 5 to 9, so the first tank is among the first five eligible zombies, and every tenth one
 * after that. The effect uses HP degree 30 and size 1.5. It lasts 45 seconds, or less in survival
 * mode when the stage countdown is shorter.
 */
using System;
using UnityEngine;

public class LevelChallengeTank : LevelChallengeMod
{
	//Every x enemy(+rnd(0,5)) will have Tank buff
	private const int threshold = 10;

	[UnameLocalization("duration", "45")]
	//Tank buff lasts x seconds
	private const int effect_duration = 45;

	[UnameLocalization("", "30")]
	private const int effect_hpMultiplier = 30;

	[UnameLocalization("", "1.5")]
	private const float effect_sizeMultiplier = 1.5f;

	private int index;

	private BattleEffect.BasicParam effect_param;


	public LevelChallengeTank() : base()
	{
		this.type = LevelChallenge.Type.tank;
	}

	public override string GetCondition()
	{
		string result;
		try
		{
			result = string.Format(base.m_textData.description, LevelChallengeTank.effect_duration);
		}
		catch
		{
			result = base.GetCondition();
		}
		return result;
	}

	public override void StartTracking()
	{
		base.StartTracking();

		// Random.Range with int arguments excludes the upper bound, giving 5 to 9.
		index = UnityEngine.Random.Range(5, threshold);
		ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
	}

	public override void StopTracking()
	{
		base.StopTracking();

		ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
	}

	private void AddEffectToZombie(ZombieLogic zombieLogic)
	{
		if (!BattleEffectTank.CanAddTankEffectToTarget(zombieLogic))
			return;

		IEffectable effectableZombie = zombieLogic.GetComponent<IEffectable>();
		if (effectableZombie == null)
			return;

		// The counter moves only after both eligibility checks pass, so skipped zombies do not
		// count.
		++index;
		if (index >= threshold)
		{
			index = 0;

			// Duration is reset each time because the shared param would otherwise keep a survival
			// cap from an earlier tank.
			effect_param.duration = effect_duration;
			effect_param.initDegree = effect_hpMultiplier;
			try
			{
				if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
				{
					var stage = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
					// The countdown is truncated: 30.7 seconds left gives 30, which replaces 45.
					// If the cast fails, the error is logged and the duration stays 45.
					int countDownTime = (int)stage.CountDownTime;
					if (effect_duration > countDownTime)
						effect_param.duration = countDownTime;
				}
			}
			catch
			{
                Debug.LogErrorFormat("Failed to set exception effect duration for effect tank.");
            }

			var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.tank, effect_param, zombieLogic.ZombieInstance);
			effectableZombie.Add(effect, false);

			var tankEff = (BattleEffectTank)effect;
			tankEff.SetSize(effect_sizeMultiplier);
		}
	}

	private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
	{
		this.AddEffectToZombie(zombieLogic);
	}
}

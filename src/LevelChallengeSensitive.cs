/*
 * Each flipper hit on the ball or on a zombie gives every alive zombie in the current stage an
 * accelerate effect of degree 2 for 1.5 seconds. effect_param is filled once in the constructor
 * and passed to the battle effect pool for each zombie.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelChallengeSensitive : LevelChallengeMod
{
	[UnameLocalization("effect duration", "1.5")]
    //All enemies on screen will gain Accelerate x seconds
	private const float effecct_duration = 1.5f;
	private const float effect_degree = 2f;
    private int index;
    private BattleEffect.BasicParam effect_param;

	public LevelChallengeSensitive() : base()
	{
		this.type = LevelChallenge.Type.sensitive;

		effect_param.initDegree = effect_degree;
		effect_param.duration = effecct_duration;
	}

    public override void StartTracking()
    {
        base.StartTracking();

        // Both handlers ignore their arguments, so every hit affects the whole stage.
        FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }

    private void AddEffectToAllZombie(){
		List<GameObject> zombieList = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
		for (int i = 0; i < zombieList.Count; ++i)
		{
			var zombieLogic = zombieList[i].GetComponent<ZombieLogic>();
			// The name test is an exact, case-sensitive match on zombieName. Objects without
			// ZombieLogic or IEffectable are also skipped.
			if (zombieLogic == null || zombieLogic.zombieName == "SuicideBomb")
            {
				continue;
			}

			var effectableZombie = zombieLogic.GetComponent<IEffectable>();
			if (effectableZombie == null)
				continue;

			// Each zombie gets its own pooled effect, with its ZombieInstance passed in.
			var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, effect_param, zombieLogic.ZombieInstance);

			effectableZombie.Add(effect, false);
		}
    }

    private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        this.AddEffectToAllZombie();
    }

	private void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData) {
		this.AddEffectToAllZombie();
	}
}

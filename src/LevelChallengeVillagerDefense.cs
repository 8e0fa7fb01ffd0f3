/*
 * Gives every hero the summon villagers ultimate skill, with a higher tier for later positions,
 * and grants 30 starting energy.
 */
using UnityEngine;

public class LevelChallengeVillagerDefense : LevelChallengeSpecialMode {
	private int initEnergy = 30;

	public LevelChallengeVillagerDefense() : base(){
		this.type = LevelChallenge.Type.villagerDefense;
	}

	public override void StartTracking()
	{
		// Sets the running state without calling base.StartTracking.
		state = LevelChallenge.State.running;
		for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
		{
			var hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];

			// If the pool returns null, that hero's current skill stays in place.
			var skill = (UltimateSkill_SummonVillagers)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(UltimateSkill_SummonVillagers).ToString(), hero.MyGameObject.transform, 1);
            if (skill != null){
				hero.MyGameObject.GetComponent<HeroSpellCaster>().SetSkill(skill);

				// Heroes at index 1 and 2 get tiers 2 and 3; all others get no SetTier call.
				if (i == 1) {
					skill.SetTier(2);
				}

				if (i == 2) {
					skill.SetTier(3);
				}
			}
		}
		// The skill button is refreshed for the current hero after the skills are swapped.
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

		Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(this.initEnergy);
	}
}

/*
 * Poison cloud. Each enable counts toward the poison cloud research, lengthens lifetime by a
 * research percentage, and sets poisoned plus a research-driven slow. A fire stimulus counts the
 * research again, plays the handler's explosion and disables all of the handler's clouds.
 * Electricity turns it static.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloudLogic_Poison : CloudLogic
{
	void OnEnable()
	{
		base.OnEnable();

		//update the research
		GlobalGameController.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_poisoncloud)
		.increaseAmount(1, ResearchPool.Instance.getConditionUpgradeArray(researchType.prop_poisoncloud));

		// Example: a bonus of 20 turns lifetime 10 into 12. startLifetime was already captured by
		// base.OnEnable and keeps 10.
		lifetime = lifetime * (100 + ResearchPool.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_durationdamage))/100;
		

		slowPercentage = ResearchPool.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_movementspeed);


		additionalEffect = BattleEffectName.poisoned;
		
		slowPercentage = ResearchPool.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_movementspeed);
	}

		public 	override void OnReceiveElementalStimulus(ElementType elementType)
		{
			if(lifetime < deathTime)
				return;

			if(elementType == ElementType.Fire)
			{
				GlobalGameController.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_poisoncloud)
				.increaseAmount(1, ResearchPool.Instance.getConditionUpgradeArray(researchType.prop_poisoncloud));


				// The explosion is played before the clouds are disabled.
				GetComponentInParent<CloudHandlerLogic>().playExplosion();
				GetComponentInParent<CloudHandlerLogic>().disableAllClouds();
			}

			if(elementType == ElementType.Electricity)
			{
				GetComponentInParent<CloudHandlerLogic>().changeCloudIntoStatic();
			}
		}

		public 	virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
		{
			if(lifetime < deathTime)
				return;
		}
}

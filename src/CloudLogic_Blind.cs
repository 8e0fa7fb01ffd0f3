/*
 * Blind variant of the cloud: after the base setup it applies blind, and an electricity stimulus
 * makes the parent handler turn it static.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloudLogic_Blind : CloudLogic
{	
	void OnEnable()
	{
		base.OnEnable();
		additionalEffect = BattleEffectName.blind;
	}



		public 	override void OnReceiveElementalStimulus(ElementType elementType)
		{
			// Fading clouds ignore all stimuli.
			if(lifetime < deathTime)
				return;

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

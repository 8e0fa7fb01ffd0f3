/*
 * Static cloud that applies shock and reacts to no element, so the other clouds' electricity
 * changes end here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloudLogic_Static : CloudLogic
{
	
	void OnEnable()
	{
		base.OnEnable();
		additionalEffect = BattleEffectName.shock;
	}



		public 	override void OnReceiveElementalStimulus(ElementType elementType)
		{
			if(lifetime < deathTime)
				return;
		}

		public 	virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
		{
			if(lifetime < deathTime)
				return;
		}
}

/*
 * Plain cloud that only deals damage. Electricity makes the parent handler turn it static, and
 * nature turns it into poison.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloudLogic_Normal : CloudLogic
{
	void OnEnable()
	{
		base.OnEnable();
		additionalEffect = BattleEffectName.none;
	}


		public 	override void OnReceiveElementalStimulus(ElementType elementType)
		{
			if(lifetime < deathTime)
				return;

			if(elementType == ElementType.Electricity)
			{
				GetComponentInParent<CloudHandlerLogic>().changeCloudIntoStatic();
			}

			if(elementType == ElementType.Nature)
			{
				GetComponentInParent<CloudHandlerLogic>().changeCloudIntoPoison();
			}
		}
}

/*
 * Gives the configured formation slot group to every zombie that the phase group on this same
 * GameObject spawns, through the ISlotGroupOwner event interface.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class ZombieSlotAssignGroup : MonoBehaviour
{
	public CoordinatesGroup slotGroup;

	void OnEnable()
	{
		ZombiePhaseGroup.OnSpawnZombie += ZombiePhaseGroup_OnSpawnZombie;
	}
	
	void OnDisable()
	{
		ZombiePhaseGroup.OnSpawnZombie -= ZombiePhaseGroup_OnSpawnZombie;
	}


	void ZombiePhaseGroup_OnSpawnZombie (ZombiePhaseGroup group, GameObject zombie)
	{
		if (group.gameObject == this.gameObject && slotGroup != null)
		{
			ExecuteEvents.Execute<ISlotGroupOwner>(zombie, null, (x, y) => x.SlotGroup = this.slotGroup);
		}

	}
}

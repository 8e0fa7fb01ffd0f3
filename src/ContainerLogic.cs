/*
 * Opens a container when its stage is finished or its battle is won. Both events go through
 * IDoorOwner.Open on this object, and callbacks are registered while the container is enabled. The
 * open and broken events fire only when isEmpty is false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ContainerLogic : MonoBehaviour, IDoorOwner, IDeath, ILevelID {
	public UnityEvent OnContainerBroken;
	public UnityEvent OnContainerOpen;

	bool initialized = false;

	public bool isEmpty = true;

	void OnEnable() {
		BattleController.OnStageFinishedCallbackList.Add(HandleOnLevelFinished);
		BattleController.OnBattleOverCallbackList.Add(HandleOnBattleOver);
	}
	void OnDisable() {
		BattleController.OnStageFinishedCallbackList.Remove(HandleOnLevelFinished);
		BattleController.OnBattleOverCallbackList.Remove(HandleOnBattleOver);
	}

	/// <summary>
	/// Stage callbacks pass an ID, and only the stage matching LevelID opens this container.
	/// </summary>
	void HandleOnLevelFinished(int levelID) {
		if(levelID == LevelID) {
			ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x, y) => x.Open());
		}
	}

	void HandleOnBattleOver(int levelID, bool result) {
		// A battle-over call opens the container only on a win for this level.
		if(result && levelID == LevelID) {
			ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x, y) => x.Open());
		}
	}

	public int LevelID { get; set; }

	public void OnDeath(int deadWay = 0, bool random = true) { }

	public void OnDisappear() {
		if(!isEmpty) {
			OnContainerBroken.Invoke();
		}
	}

	#region IDoorOwner implementation

	public void PrepareBreakDoor() { }

	public void Open() {
		if(!isEmpty) {
			OnContainerOpen.Invoke();
		}
	}

	public void Close() { }

	public void Break() { }

	public void OnDoorBroken() { }

	#endregion
}

/*
 * Acts as a switch over its child MultistageObjects. Every hit from the static onHit event is
 * checked against this activator's own children. Once all of them are active, it toggles each
 * target and raises allObjectsAreActivated. The lock and reset options decide whether the pieces
 * freeze or start over after completion.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class MultistageActivator : MonoBehaviour {

	public bool resetAllStatesWhenCompleted = false;
	public bool lockStateOfObjectsWhenCompleted = true;
	public GameObject[] targetsToActivate;

	[Header("Sequence Parameters")]
	public bool objectsMustBeHitInSequence = false;
	public bool resetObjectsIfWrongSequence = false;
	public List<MultistageObject> sequence;
	private int sequenceIndex = 0;
	private List<MultistageObject> objectList;

	public delegate void AllObjectsAreActivated(MultistageActivator mA);
	public static event AllObjectsAreActivated allObjectsAreActivated;

	void Start () {
		// Children are gathered once here, so objects added later are not tracked.
		objectList = new List<MultistageObject>(GetComponentsInChildren<MultistageObject>());
	}
	
	void OnEnable () {
		MultistageObject.onHit += MultiStageObjectWasHit;
	}
	
	void OnDisable () {
		MultistageObject.onHit -= MultiStageObjectWasHit;
	}

	void MultiStageObjectWasHit (MultistageObject mO, bool isActive) {
		if (objectList.Contains(mO)){
			if(objectsMustBeHitInSequence) sequenceCheck(mO);
			// Order is checked before completion, so in sequence mode the switch fires only
			// once the required sequence was followed.
			if(checkForCompletion() && (!objectsMustBeHitInSequence || sequenceIndex >= sequence.Count)){
				if(lockStateOfObjectsWhenCompleted) setAllObjectsLockedStateTo(true);

				for(int i=0; i<targetsToActivate.Length; ++i)
					ExecuteEvents.Execute<IControlableBySwitch>(targetsToActivate[i], null, (x, y) => x.Toggle());

                if (resetAllStatesWhenCompleted) {
					sequenceIndex = 0;
					resetAllObjectsState();
				}
				if(allObjectsAreActivated != null) allObjectsAreActivated(this);
			}
		}
	}

	void sequenceCheck (MultistageObject mO) {
		// A hit on the next expected object advances the index. A wrong hit resets all pieces only
		// if that option is on. Once the index reaches the end, nothing more is checked.
		if(sequenceIndex >= 0 && sequenceIndex < sequence.Count){
			if(sequence[sequenceIndex] == mO) {
				sequenceIndex++;
			} else if(resetObjectsIfWrongSequence){
				resetAllObjectsState();
				sequenceIndex = 0;
			}
		}
	}

	bool checkForCompletion () {
		foreach (MultistageObject obj in objectList) {
			if (!obj.isActive) return false;
		}
		return true;
	}

	void resetAllObjectsState () {
		foreach (MultistageObject obj in objectList) {
			obj.reset();
		}
	}

	void setAllObjectsStateTo (bool state) {
		foreach (MultistageObject obj in objectList) {
			obj.isActive = state;
		}
	}

	void setAllObjectsLockedStateTo (bool state) {
		foreach (MultistageObject obj in objectList) {
			obj.lockState = state;
		}
	}
}

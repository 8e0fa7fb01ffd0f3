/*
 * Runs UnityEvents set up in the inspector when level and battle events occur. Awake indexes the
 * serialized events list by LevelEventType, and OnEnable and OnDisable attach and detach handlers
 * on static BattleController and LevelLogic events. The level start, finish and phase handlers act
 * only when the reported level equals LevelID, while battle-over fires for any level.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CustomLevelEventTrigger : MonoBehaviour, ILevelID {
	[System.Serializable]
	public class CustomEntry {
		public LevelEventType eventType;
		[SerializeField] public UnityEvent customEvent;
	}
	
	private Dictionary<LevelEventType, CustomEntry> eventsDictionary;
	
	[HideInInspector]
	public List<CustomEntry> events = new List<CustomEntry>();
	
	private int levelID;
	public int LevelID {
		get {
			return levelID;
		}
		set {
			levelID = value;
		}
	}
	
	void Awake() {
		eventsDictionary = new Dictionary<LevelEventType, CustomEntry>();
		
		for (int i = 0; i < events.Count; i++) {
			// The first entry of a type wins; later duplicates are skipped.
			if (!eventsDictionary.ContainsKey(events[i].eventType)) {
				eventsDictionary.Add(events[i].eventType, events[i]);
			}
		}
	}
	
	void Start() {
		InvokeEvent(LevelEventType.OnStart);
	}
	
	void OnEnable() {
		BattleController.OnStageStart += HandleOnLevelStart;
		LevelLogic.OnEnterPhase += HandleOnEnterPhase;
		BattleController.OnStageFinished += this.HandleOnLevelFinished;
		BattleController.OnBattleOver += this.GameController_OnBattleOver;
	}
	
	/// <summary>
	/// Detaching here keeps a disabled or destroyed trigger from receiving the static events.
	/// </summary>
	void OnDisable() {
		BattleController.OnStageStart -= HandleOnLevelStart;
		LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
		BattleController.OnStageFinished -= this.HandleOnLevelFinished;
		BattleController.OnBattleOver -= this.GameController_OnBattleOver;
	}

	public void InvokeEvent(LevelEventType eventType) {
		// Types with no entry do nothing.
		if (eventsDictionary.ContainsKey(eventType)) {
			CustomEntry entry = eventsDictionary[eventType];
			
			entry.customEvent.Invoke();
		}
	}
	
	public CustomEntry FindEntry(LevelEventType eventType) {
		foreach (CustomEntry entry in events) {
			if (entry.eventType == eventType) {
				return entry;
			}
		}
		return null;
	}
	
	/// <summary>
	/// AddEvent, RemoveEvent and ClearEvents change only the list; the dictionary built in Awake
	/// does not see them until Awake runs again.
	/// </summary>
	public void AddEvent(LevelEventType eventType) {
		CustomEntry entry = FindEntry(eventType);
		if (entry != null) {
			Debug.LogErrorFormat("Failed to add event {0}. There is already an event in the list", eventType);
		} else {
			CustomEntry newEntry = new CustomEntry();
			newEntry.eventType = eventType;
			newEntry.customEvent = new UnityEvent();
			
			events.Add(newEntry);
		}
	}
	
	public void RemoveEvent(int id) {
		events.RemoveAt(id);
	}
	
	public void ClearEvents() {
		events.Clear();
	}
	
	private void HandleOnLevelStart(int curLevel) {
		if (curLevel != LevelID) {
			return;
		}
		
		InvokeEvent(LevelEventType.OnLevelStart);
	}
	
	private void HandleOnLevelFinished(int curLevel) {
		if (curLevel != LevelID) {
			return;
		}
		InvokeEvent(LevelEventType.OnLevelFinished);
	}
	
	private void GameController_OnBattleOver(int curLevel, bool win) {
		
		if (win) {
			InvokeEvent(LevelEventType.OnPlayerWinBattle);
		} else {
			InvokeEvent(LevelEventType.OnPlayerLoseBattle);
		}
	}
	
	private void HandleOnEnterPhase(LevelLogic curLevel, int phase) {
		if (curLevel.LevelID != LevelID) {
			return;
		}
		// Only phase 2 has an event type; other phases do nothing.
		if (phase == 2) {
			InvokeEvent(LevelEventType.OnEnterPhase_2);
		}
	}
}

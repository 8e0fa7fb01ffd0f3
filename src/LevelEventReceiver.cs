/*
 * Forwards battle events to UnityEvents set up in the inspector, but only for the level whose ID
 * matches LevelID. Handlers are attached in OnEnable and removed in OnDisable, so a disabled
 * receiver reacts to nothing. Separately, eventList holds UnityEvents by reference, without
 * duplicates, and callers can add to it, remove from it and search it.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;


public class LevelEventReceiver : MonoBehaviour, ILevelID
{
    public int LevelID
    {
        get; set;
    }

    public List<UnityEvent> eventList;

    public UnityEvent OnLevelStart;
    public UnityEvent OnLevelFinished;
    public UnityEvent OnEnterPhaseTwo;
    public UnityEvent OnEnterPhaseThree;
    public UnityEvent OnEnterPhaseFour;
    public UnityEvent OnEnterPhaseFive;
    public UnityEvent OnEnterPhaseSix;

    UnityEvent temp;

    void OnEnable()
    {
        BattleController.OnStageStart += HandleOnLevelStart;
        LevelLogic.OnEnterPhase += HandleOnEnterPhase;
        BattleController.OnStageFinished += HandleOnLevelFinished;
    }

    void OnDisable()
    {
        BattleController.OnStageStart -= HandleOnLevelStart;
        LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
        BattleController.OnStageFinished -= HandleOnLevelFinished;
    }

    void HandleOnLevelStart(int curLevel)
    {
        if (curLevel != LevelID)
            return;
        OnLevelStart.Invoke();
    }

    void HandleOnLevelFinished(int curLevel)
    {
        if (curLevel != LevelID)
            return;
        OnLevelFinished.Invoke();
    }

    /// <summary>
    /// Only phases 2, 3, 4, 5 and 6 fire an event; any other phase number is ignored.
    /// </summary>
    void HandleOnEnterPhase(LevelLogic curLevel, int phase)
    {
        if (curLevel.LevelID != LevelID)
            return;

        if (phase == 2)
            OnEnterPhaseTwo.Invoke();

        if (phase == 3)
            OnEnterPhaseThree.Invoke();

        if (phase == 4)
            OnEnterPhaseFour.Invoke();

        if (phase == 5)
            OnEnterPhaseFive.Invoke();

        if (phase == 6)
            OnEnterPhaseSix.Invoke();
    }

    public bool ContainsEvent(UnityEvent e)
    {
        return FindEvent(e) >= 0;
    }

    /// <summary>
    /// Matches by reference and returns -1 when the event is absent, which ContainsEvent, AddEvent
    /// and RemoveEvent rely on.
    /// </summary>
    public int FindEvent(UnityEvent _e)
    {
        var i = eventList.FindIndex((e) => {
            return e == _e;
        });
        return i;
    }

    public void AddEvent(UnityEvent e)
    {
        if (FindEvent(e) < 0)
            eventList.Add(e);
    }

    public void RemoveEvent(UnityEvent e)
    {
        int index = FindEvent(e);
        if (index >= 0)
            eventList.RemoveAt(index);
    }

    public void ClearEvents()
    {
        eventList.Clear();
    }

    /// <summary>
    /// Static form of AddEvent for any list: returns true if the event was added, and false if that
    /// instance was already present.
    /// </summary>
    public static bool AddEventToList(List<UnityEvent> _list, UnityEvent _e)
    {
        var i = _list.FindIndex((e) => {
            return e == _e;
        });

        if (i < 0)
        {
            _list.Add(_e);
            return true;
        }
        return false;
    }
}

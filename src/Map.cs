using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The world map: its level points and paths. On start each point reads the player's progress;
/// the points just unlocked become the levels of interest and the point of the level last played
/// (else the first) the current one.
/// </summary>
public class Map : MonoBehaviour
{
    public static event System.Action<Map> OnMapInitialized;

    public LevelPoint survivalStartLevelPoint;
    public LevelPoint weeklyLevelPoint;
    public LevelPoint currentPoint;
    public LevelPoint[] levelPoints = new LevelPoint[0];
    public List<LevelPointPath> pathList = new List<LevelPointPath>();
    public List<LevelPoint> interestedLevels = new List<LevelPoint>();
    public bool initialized;

    public bool Initialized { get { return initialized; } }

    void Start()
    {
        levelPoints = GetComponentsInChildren<LevelPoint>(true);
        pathList = GetComponentsInChildren<LevelPointPath>(true).ToList();
        foreach (LevelPoint point in levelPoints)
        {
            point.Init();
        }
        interestedLevels = levelPoints.Where(p => p.LevelProgressData != null && p.LevelProgressData.st == LevelStatus.justUnlocked).ToList();
        LevelPointProgressData lastPlayed = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        currentPoint = lastPlayed != null ? levelPoints.FirstOrDefault(p => p.id == lastPlayed.id) : null;
        if (currentPoint == null && levelPoints.Length > 0)
            currentPoint = levelPoints[0];
        initialized = true;
        if (OnMapInitialized != null)
            OnMapInitialized(this);
    }

    public void SelectLevelPoint(LevelPoint levelPoint)
    {
        currentPoint = levelPoint;
        levelPoint.Select(true);
        SingleInstance<MapCanvas>.Instance.ShowInformationPanel(levelPoint);
    }
}

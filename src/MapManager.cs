using System;
using UnityEngine;

/// <summary>
/// The map scene: the map once it has set itself up (OnMapLoaded tells), the world canvas for
/// level point names, and the model viewer of the hero and card panels.
/// </summary>
public class MapManager : SingleInstance<MapManager>
{
    public static event Action<Map> OnMapLoaded;

    public Map currentMap;
    public Canvas worldCanvas;
    public ModelHandler modelHandler;
    public bool inMapTutorial;

    private void OnEnable()
    {
        Map.OnMapInitialized += HandleOnMapInitialized;
    }

    private void OnDisable()
    {
        Map.OnMapInitialized -= HandleOnMapInitialized;
    }

    private void HandleOnMapInitialized(Map map)
    {
        currentMap = map;
        if (OnMapLoaded != null)
        {
            OnMapLoaded(map);
        }
    }
}

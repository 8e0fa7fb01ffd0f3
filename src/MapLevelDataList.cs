using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The economy of every level point of the map (Resources/Data/Map/MapLevelDataList.json).
/// EconomyDataReader fills it from the economy spreadsheet and saves it; the map applies each entry
/// to its level point.
/// </summary>
[System.Serializable]
public class MapLevelDataList
{
    public static string path = "Assets/Resources/Data/Map/MapLevelDataList.json";

    public List<LevelPointMetaData> levelMetaDataList = new List<LevelPointMetaData>();

    /// <summary>
    /// Reads the shipped list; null when it cannot.
    /// </summary>
    public static MapLevelDataList Load()
    {
        MapLevelDataList list = JsonIO.Deserialization<MapLevelDataList>(JsonIO.ImportJsonFromFile(Application.dataPath + path.Substring("Assets".Length)));
        if (list == null)
        {
            Debug.LogError("Failed to load map level data at path: " + path);
        }
        return list;
    }

    public void Save()
    {
        JsonIO.ExportObjectToJsonFile(this, path, true);
    }
}

using System.Collections.Generic;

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

    public void Save()
    {
        JsonIO.ExportObjectToJsonFile(this, path, true);
    }
}

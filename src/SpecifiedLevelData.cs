/// <summary>
/// A stage scene of a level point: its scene name and stage id.
/// </summary>
[System.Serializable]
public class SpecifiedLevelData
{
    public string name;
    public int id;
}

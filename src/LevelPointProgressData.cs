/// <summary>
/// Saved progress of one level point. The short names keep the save small: st the status, n the
/// normal stars, e the elite stars and c the challenge stars earned.
/// </summary>
[System.Serializable]
public class LevelPointProgressData
{
    public int id;
    public LevelStatus st;
    public int n;
    public int e;
    public int c;
    public bool isUnlockElite;
    public bool isUnlockSolo;

    public LevelPointProgressData()
    {
    }

    public LevelPointProgressData(int _id, LevelStatus status)
    {
        id = _id;
        st = status;
    }
}

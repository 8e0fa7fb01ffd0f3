/// <summary>
/// A skill in one slot of a hero: its id and level. A value type, so the slot arrays of a hero
/// need no filling; an empty id is an empty slot. Saved as "id@level".
/// </summary>
[System.Serializable]
public struct HeroSkilData
{
    public string id;
    public int level;

    public static HeroSkilData None
    {
        get
        {
            HeroSkilData none;
            none.id = string.Empty;
            none.level = 0;
            return none;
        }
    }

    /// <summary>
    /// Reads "id@level". Without a valid level the skill is at level 1.
    /// </summary>
    public void LoadFromStringData(string data)
    {
        string[] parts = data.Split('@');
        id = parts[0];
        if (parts.Length < 2 || !int.TryParse(parts[1], out level))
        {
            level = 1;
        }
    }

    public string ToStringData()
    {
        return string.IsNullOrEmpty(id) ? string.Empty : id + "@" + level;
    }
}

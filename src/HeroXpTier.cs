/// <summary>
/// XP and tier of one hero as kept in the backend user data under "&lt;id&gt;_xp".
/// </summary>
[System.Serializable]
public class HeroXpTier
{
    public int xp;
    public int tier;
}

/// <summary>
/// Static data of one hero: names of its resources and its base stats. The high-level stats grow
/// by their growth per level and by their modifier per solo badge.
/// </summary>
[System.Serializable]
public class HeroData : CharacterData
{
    public int id;
    public string name;
    public int star = 1;
    public ElementType Element;
    /// <summary>
    /// False keeps the hero out of shops, rewards and random draws.
    /// </summary>
    public bool available = true;

    public string prefab;
    public string icon;
    public string dialog_icon;
    public string soloBadgeIcon;
    public string defaultBall;

    public int BaseHighLvlHealth;
    public int BaseHighLvlAttack;
    public int BaseHighLvlMagic;
    public float HealthGrowth = 1f;
    public float AttackGrowth = 1f;
    public float MagicGrowth = 1f;
    public float HealthModPerSoloBadge;
    public float AttackModPerSoloBadge;
    public float MagicModPerSoloBadge;
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One template Hero per hero of the hero database (Resources/Data/Hero/HeroDatabase.json), in id
/// order. GetHero(HeroMetaData) builds the player's own copies from them.
/// </summary>
public class HeroPool : Singleton<HeroPool>
{
    public static string path = "Assets/Resources/Data/Hero/HeroDatabase.json";

    public bool initialized = false;
    public List<Hero> heros = new List<Hero>();

    protected HeroPool() { }

    [System.Serializable]
    public class HeroDatabase
    {
        public List<HeroData> heros = new List<HeroData>();
    }

    public void Init()
    {
        HeroDatabase database = JsonIO.Deserialization<HeroDatabase>(JsonIO.ImportJsonFromFile(Application.dataPath + path.Substring("Assets".Length)));
        heros = new List<Hero>();
        if (database == null)
        {
            Debug.LogError("Failed to load hero database at path: " + path);
            return;
        }
        foreach (HeroData data in database.heros)
        {
            Hero hero = new Hero(data.name);
            hero.LoadData(data);
            hero.available = data.available;
            heros.Add(hero);
        }
        heros.Sort((h1, h2) => h1.ID.CompareTo(h2.ID));
        initialized = true;
    }

    public List<Hero> GetAllHeros()
    {
        return heros;
    }

    /// <summary>
    /// The template of a hero id, or null.
    /// </summary>
    public Hero GetHeroTemplate(int id)
    {
        return heros.Find(h => h.ID == id);
    }

    public Hero GetHero(int id)
    {
        return GetHeroTemplate(id);
    }

    /// <summary>
    /// A new Hero for the saved data, a borrowed one for a negative id; null when the database has
    /// no such hero.
    /// </summary>
    public Hero GetHero(HeroMetaData metaData)
    {
        Hero template = GetHeroTemplate(Mathf.Abs(metaData.id));
        if (template == null)
        {
            Debug.LogErrorFormat("Failed to find hero {0} in the hero database.", metaData.id);
            return null;
        }
        Hero hero = template.Clone();
        hero.InitFromMetaData(metaData);
        return hero;
    }

    public bool HasAvailableHero(int id)
    {
        Hero hero = GetHeroTemplate(id);
        return hero != null && hero.IsAvailable;
    }

    /// <summary>
    /// The first available hero after the id, wrapping round to the first one; 0 when none is
    /// available.
    /// </summary>
    public int GetNextAvailableHeroId(int id)
    {
        Hero next = heros.Find(h => h.ID > id && h.IsAvailable);
        if (next == null)
        {
            next = heros.Find(h => h.IsAvailable);
        }
        return next == null ? 0 : next.ID;
    }
}

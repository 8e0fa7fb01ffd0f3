/*
 * Wraps one deserialized skill record. The name, description and hint come from the TextDatabase
 * entry whose className equals the skill's ID, with placeholder text when none matches. The icon
 * is loaded lazily and cached. InstantiateSkillLogic loads the skill's prefab from Resources and
 * gives the new SkillLogic this metadata and a level. Eligibility matches a hero by a fixed hero
 * ID, or else by element. Level is clamped to 1–5, and Clone shares the same record while copying
 * only the level.
 */
using System;
using UnityEngine;

public class SkillMetaData : ILevelable
{
    public const string PREFAB_PREFIX = "Prefabs/Skills/";


    [System.Serializable]
    public class SerializedData
    {
        public string id;
        public Genre genre;
        public Rarity rarity;
        public ElementType element;
        public int heroId;
        public string iconName;
        public bool isHidden;
    }

    [System.Serializable]
    public class SkillString
    {
        public string className;
        public string name;
        public string description_1;
        public string description_2;
        public string description_3;
        public string description_4;
        public string description_5;
        public string hint;
    }

    [System.Serializable]
    public class ProgressData
    {
        /// <summary>
        /// Static, so one flag is shared by every ProgressData.
        /// </summary>
        public static bool IsNewChanged;
        public string id;
        public int level;
        public bool isNew = true;
        public ProgressData()
        {
        }
    }

    /// <summary>
    /// active, ballMod and normal have the same value as ballModifier, so they compare equal to it
    /// wherever a genre is tested.
    /// </summary>
    public enum Genre
    {
        ballModifier,
        ultimate,
        passive,
        unknown = 100,
        active = ballModifier,
        ballMod = ballModifier,
        normal = ballModifier
    }
    public enum Rarity
    {
        normal,
        epic,
        legendary,
        common = normal
    }

    SerializedData serializedData;

    public SkillMetaData(SerializedData data)
    {
        serializedData = data;
    }

    public ElementType Element { get { return serializedData.element; } }

    public Rarity SkillRarity { get  { return serializedData.rarity; }  }

    /// <summary>
    /// ID and SkillGenre fall back to an empty string and to ballModifier when there is no record;
    /// the other properties read the record directly.
    /// </summary>
    public string ID { get { return serializedData == null ? string.Empty : serializedData.id; } }



    public Genre SkillGenre
    {
        get { return serializedData == null ? SkillMetaData.Genre.ballModifier : serializedData.genre; }
    }

    public virtual string DisplayName
    {
        get
        {
            int index = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(s => s.className == ID);
            if (index > -1)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].name;
            }
            return "Skill DisplayName Placeholder";
        }
    }
    /// <summary>
    /// Levels 1 to 5 pick description_1 to description_5. Any other level, or an ID with no text
    /// entry, returns the placeholder.
    /// </summary>
    public virtual string Description(int level)
    {
        int index = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(s => s.className == ID);
        if (index > -1)
        {
            if (level == 1)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].description_1;
            }
            else if (level == 2)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].description_2;
            }
            else if (level == 3)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].description_3;
            }
            else if (level == 4)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].description_4;
            }
            else if (level == 5)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].description_5;
            }
            
        }
        return "Skill Description Placeholder";
    }
    
    public virtual string Hint
    {
        get
        {
            int index = Singleton<TextDatabase>.Instance.uielementData.skillStrings.FindIndex(s => s.className == ID);
            if(index > -1)
            {
                return Singleton<TextDatabase>.Instance.uielementData.skillStrings[index].hint;
            }
            return "Skill Hint Placeholder";
        }
    }
    Sprite icon;


    public bool IsHidden
    { 
        get { return serializedData.isHidden; }
    }
    

    public SkillLogic InstantiateSkillLogic(Transform parent, int level)
    {
        // The prefab path is PREFAB_PREFIX followed by the skill id; if Resources finds nothing
        // there, the method returns null.
        GameObject skillLogicPrefab = Resources.Load<GameObject>(PREFAB_PREFIX + serializedData.id);
        if (skillLogicPrefab == null)
        {
            return null;
        }
        GameObject newSkillLogicInstance = MonoBehaviour.Instantiate(skillLogicPrefab, parent);
        skillLogicPrefab = null;
        if (newSkillLogicInstance != null)
        {
            var newSkillLogic = newSkillLogicInstance.GetComponent<SkillLogic>();
            newSkillLogic.SkillMeta = this;
            // Level goes through the clamped setter, so a requested 7 becomes 5.
            newSkillLogic.Level = level;
            newSkillLogic.transform.localPosition = Vector3.zero;
            newSkillLogic.transform.localRotation = Quaternion.identity;
            return newSkillLogic;
        }
        return null;
    }

    public virtual Sprite Icon
    {
        get
        {
            // The icon is cached. Resources under Sprites is tried first, and
            // GlobalGameController.GetIcon only when that yields nothing. ClearIconReference
            // empties the cache so the next access loads again.
            if(serializedData != null && icon == null)
            {
                icon = Resources.Load<Sprite>("Sprites/" + serializedData.iconName);
            }
            if(icon == null)
            {
                icon = Singleton<GlobalGameController>.Instance.GetIcon(serializedData.iconName);
            }
            return icon;
        }
    }

    public void ClearIconReference()
    {
        icon = null;
    }

    public bool IsValidForHero(Hero hero)
    {
        // A hero whose ID is 10000 is never eligible. A positive heroId ties the skill to that one
        // hero, compared with AbsoluteID here. Otherwise the skill fits any hero of its element,
        // and a skill with element None fits no hero. For example, heroId 0 with element Fire
        // accepts every Fire hero.
        if (hero.ID == 10000)
        {
            return false;
        }
        if (serializedData.heroId > 0)
        {
            return serializedData.heroId == hero.AbsoluteID;
        }
        else
        {
            if (serializedData.element == ElementType.None)
            {
                return false;
            }
            return serializedData.element == hero.Element;
        }      
    }
    public bool IsValidForHero(int id , ElementType elem)
    {
        // Same rules as the Hero overload, except that a positive heroId is compared with the
        // given id.
        if (id == 10000)
        {
            return false;
        }
        if (serializedData.heroId > 0)
        {
            return serializedData.heroId == id;
        }
        else
        {
            if (serializedData.element == ElementType.None)
            {
                return false;
            }
            return serializedData.element == elem;
        }
    }
    public Hero getAssociatedHero()
    {
        // Prefers the player's own hero instance and falls back to HeroPool's entry when the
        // player has no hero with that ID.
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find(h => h.ID == serializedData.heroId);
        if(hero != null)
        {
            return hero;
        }
        return Singleton<HeroPool>.Instance.GetHero(serializedData.heroId);
    }

    public bool IsAvailable()
    {
        // The heroId test comes first, so HeroPool is not queried for skills with no hero.
        return serializedData.heroId > 0 && Singleton<HeroPool>.Instance.GetHero(serializedData.heroId).IsAvailable;
    }


    protected int level = 1;
    protected int maxLevel = 5;
    protected int minLevel = 1;

    public virtual int Level { get { return level; } set { level = Mathf.Clamp(value, minLevel, maxLevel); } }
    public int MaxLevel { get { return maxLevel; } }

    public SkillMetaData Clone()
    {
        // The clone shares the same record object and copies only the level; its icon cache starts
        // empty.
        SkillMetaData clone = new SkillMetaData(serializedData);
        clone.Level = level;
        return clone;
    }

    
}

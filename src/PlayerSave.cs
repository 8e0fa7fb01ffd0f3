using System.Collections.Generic;

/// <summary>
/// Everything the game keeps for one player. PlayerSaveIO writes it as one JSON file, and each
/// section is also uploaded alone under its own user data key ("basic", "hero", "skill",
/// "upgrades", "zombie", "questBasic", "questProgress").
/// </summary>
[System.Serializable]
public class PlayerSave
{
    public BasicData basicData = new BasicData();
    public HerosData heroData = new HerosData();
    public TutorialData tutorialData = new TutorialData();
    public MapData mapData = new MapData();
    public SkillData skillData = new SkillData();
    public UpgradeData upData = new UpgradeData();
    public ZombiesData zombieData = new ZombiesData();
    public ItemsData itemsData = new ItemsData();
    public QuestBasicData questBasic = new QuestBasicData();
    public QuestProgressData questProgress = new QuestProgressData();

    /// <summary>
    /// Card level of a research, 0 when it has no save entry yet.
    /// </summary>
    public int getResearchLevel(researchType rType)
    {
        researchMetaData data = upData.researchSaveData.Find(r => r.rType == rType);
        return data == null ? 0 : data.cardLevel;
    }

    /// <summary>
    /// The card of a zombie name and tier, or null while that zombie has not been met.
    /// </summary>
    public ZombieCardMetaData getZombieCardMetaData(string zombieName, int tier)
    {
        return zombieData.knownZombies.Find(z => z.zombieName == zombieName && z.zombieTier == tier);
    }

    [System.Serializable]
    public class BasicData
    {
        public int deathCount;
        public int survivalMaxTier;
        public int lastSurvivalModeTier;
        public int survivalTicketsPurchased;
        public int weeklyAttemptsToday;
        public int firstEnterWeeklyDay;
        public int lastWeeklyRewardTime;
        public int weeklyRewardDropTimes;
        public int energyPurchasesAttempted;
        public int energyPurchasesAttemptedToday;
        public int refreshLimitedStoreTimesLeft = -1;
        public int refreshMissionTimesLeft = -1;
        public int lastRefreshLimitedShopTimeSeconds;
        public double lastServerTimeSeconds;
        public int loginDays = 1;
        public int loginDaysClaimed;
        public int totalLoginDays;
        public bool showLoginRewardPanel = true;
        public int changedNameAmount;
        public int facebookShareCount;
        public BattleController.Result lastBattleResult;
        public List<string> learnedSkills = new List<string>();
        public List<Statistics.trackValue> savedStatistics = new List<Statistics.trackValue>();
    }

    [System.Serializable]
    public class HerosData
    {
        public List<HeroMetaData> heros = new List<HeroMetaData>();
        /// <summary>
        /// Hero ids of the battle deck; 0 is an empty slot.
        /// </summary>
        public int[] heroSequenceIDs = new int[HeroSequence.MAX_HERO_NUM];
        public bool borrowedHero;
        public int borrowedHeroRemainingUse;
    }

    [System.Serializable]
    public class TutorialData
    {
        public bool prologueLevel;
        public bool unlock_map;
        public bool hasTappedFirstMapItem;
        public bool hasUnlockedMapDrag;
        public bool addedbear;
        public bool addedclown;
        public bool flipper;
        public bool flipperHit;
        public bool flipperAim;
        public bool midline;
        public bool ballDrop;
        public bool bossIntro;
        public bool clownIntro;
        public bool element;
        public bool energy;
        public bool powerup;
        public bool skill;
        public bool switchHero;
        public bool surfaceOil2;
        public bool surfaceWater;
        public bool zShield;
        public bool doubleloot;
        public bool cheatHpDrop;
        public bool firstGatcha;
        public bool fakeGatcha1 = true;
        public bool fakeGatcha2 = true;
        public bool fakeGatcha3 = true;
        public bool fakeGatcha4 = true;
        public bool fakeGatcha5 = true;
        public bool getHeroStone;
        public bool getpustone;
        public bool heroStone;
        public bool hasChooseVT;
        public bool hasGalleryKey;
        public bool survival;
        public bool weekly1;
        public bool weekly2;
        public bool unlockHero;
        public bool unlockLab;
        public bool unlockQuest;
        public bool unlockSetting;
        public bool unlockShop;
        public bool unlockPbEnergy;
        public bool unlockPbMercenary;
        public bool unlockPbRevive;
        public bool buyPbEnergy;
        public bool buyPbMencenary;
        public bool buyPbRevive;
        public bool purchasedPrebattleEnergy;
        public bool purchasedPrebattleMercenary;
        public bool purchasedPrebattleRevive;
        public List<string> finishedDialogTopics = new List<string>();
    }

    [System.Serializable]
    public class MapData
    {
        public int farthestLevelPointId;
        public int currentLevelPointID;
        public int unlockedDoorID;
        public List<LevelPointProgressData> mapLevelProgressList = new List<LevelPointProgressData>();

        /// <summary>
        /// The entry of a level point; a missing one is added with the given status.
        /// </summary>
        public LevelPointProgressData GetOrAddLevelProgressData(int id, LevelStatus status)
        {
            LevelPointProgressData data = mapLevelProgressList.Find(l => l.id == id);
            if (data == null)
            {
                data = new LevelPointProgressData(id, status);
                mapLevelProgressList.Add(data);
            }
            return data;
        }

        /// <summary>
        /// A level point without an entry is still locked.
        /// </summary>
        public LevelStatus GetLevelStatus(int id)
        {
            LevelPointProgressData data = mapLevelProgressList.Find(l => l.id == id);
            return data == null ? LevelStatus.locked : data.st;
        }
    }

    [System.Serializable]
    public class SkillData
    {
        public List<SkillMetaData.ProgressData> ownedSkills = new List<SkillMetaData.ProgressData>();
    }

    [System.Serializable]
    public class UpgradeData
    {
        public List<PowerupMetaData> powerupsSaveData = new List<PowerupMetaData>();
        /// <summary>
        /// For each battle deck slot, the index into powerupsSaveData of its powerup; -1 for none.
        /// </summary>
        public int[] powerupSequence = new int[0];
        public List<PowerUpCard> powerupCardData = new List<PowerUpCard>();
        public List<researchMetaData> researchSaveData = new List<researchMetaData>();
    }

    [System.Serializable]
    public class ZombiesData
    {
        public List<ZombieCardMetaData> knownZombies = new List<ZombieCardMetaData>();
    }

    [System.Serializable]
    public class ItemsData
    {
        public List<string> hasPurchasedItems = new List<string>();
        public List<LimitedStoreItemMeta> limitedSlotItems = new List<LimitedStoreItemMeta>();
    }

    [System.Serializable]
    public class QuestBasicData
    {
        public List<EventActivityMetaData> savedActivities = new List<EventActivityMetaData>();
    }

    /// <summary>
    /// Progress of the quests QuestPool tracks, one entry per quest id.
    /// </summary>
    [System.Serializable]
    public class QuestProgressData
    {
        public List<Quest.ProgressData> quests = new List<Quest.ProgressData>();
    }
}

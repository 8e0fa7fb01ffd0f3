using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GlobalSettings {
    public static string path = string.Format("{0}Data/Global/GlobalSettings.json", resourceFolderPath);

    public const string resourceFolderPath = "Assets/Resources/";

    public static int MAX_REFRESH_LIMITED_TIMES = 9999999;
    public static int MAX_REFRESH_MISSION_TIMES = 9999999;

    public static string tag_zombie = "Zombie";
    public static string tag_enemy = "Enemy";
    public static string tag_player = "Player";
    public static string tag_human = "Human";
    public static string tag_neutral = "Neutral";
    public static string tag_prop = "Prop";

    public const float dynamicTextScaleIPHONEMultiplier = 0.9f;
    public const LevelDifficulty sceneViewDifficulty = LevelDifficulty.normal;

    public static int LIMITED_TIME_SHOP_REFRESH_COST = 3;

    public const int PLAYFAB_SHOP_LIMITED_PERIOD = 28800;
    public const int REFRESH_LIMITED_BASE_COST = 3;
    public const int REFRESH_LIMITED_INCREMENT = 3;
    public const int REFRESH_LIMITED_MAX_COST = 57;

    public static int QUEST_REFRESH_COST = 5;

    public const int REFRESH_VITALITY_BASE_COST = 20;
    public const int REFRESH_VITALITY_INCREMENT = 10;
    public const int REFRESH_VITALITY_MAX_COST = 9999999;

    public const int HERO_MAX_LEVEL = 50;
    public const int HERO_LEVEL_PER_EVOLVE = 10;
    public const int HERO_MAX_TIER = 3;

    public const int HERO_EVOLVE_BUFF= 10;

    public const int MAXLEVELIDFORBADGE = 100;

    public const int BONUS_HP_PER_STONE = 5;

    public int MAX_FREEENERGY;
    public const int MAX_SURVIVAL_TIER = 40;

    public const int SURVIVAL_TIME_MAX = 10000;

    //damage constants
    public const int baseHighAttribute = 20;
    public const int propDamageMultiplier = 15;
    public const float comboAdditionalDamage = 0.1f;
    public const float zombieHpMultiplierInSolo = 0.3f;

    // zombie move constants
    public const float zombieAttackIntervalBase = 2;
    public const float zombieAttackIntervalMin = 0.2f;
    public const float zombieAttackPropDamageMultiplier = 1.5f;
    public const float zombieMovementSpeedMax = 12.0f;
    public const float zombieMovementSpeedAttributeMax = 6.0f;

    // Global buff constants
    public const int GLOBAL_BUFF_HP_REFMULTIPLIER_MAX = (int)(1000 + 0.1f * 1000);
    public const int GLOBAL_BUFF_ATK_REFMULTIPLIER_MAX = (int)(1000 + 0.1f * 1000);
    public const int GLOBAL_BUFF_ELEM_REFMULTIPLIER_MAX = (int)(500 + 0.3f * 1000);
    public const int GLOBAL_BUFF_SPEED_REFMULTIPLIER_MAX = (int)(500 + 0.2f * 1000);
    public const int maxGlobalBuffOfMovementSpeedMultiplier = 3;

    public const float dynamicTextFontsize = 55.0f;
    public const float RetrieveBallCooldown = 15.0f;
    public const float pinballZAxisGravity = 30.0f;

    public float survivalModeHpDropRateMultiplier = 0;

    public const float elementRelation_strong_damageModifier = 0.5f;
    public const float elementRelation_weak_damageModifier = 0.65f;
    public const float elementRelation_strong_citChanceMultiplier = 0.20f;

    // Layer Masks
    public static int enemyLayer;
    public static int ballLayer;
    public static int groundLayer;
    public static int destructable;
    public static int flipperLayer;
    public static int unwalkableLayer;
    public static int blockBallLayer;
    public static int blockBallOnlyLayer;
    public static int blockZombieLayer;
    public static int groundSurfaceLayer;
    public static int uiLayer;
	public static int characterLayer;
    public static int ignoreBallZombieLayer;
    public static int particleLayer;
	public static int defaultLayer;

    public const int UNLOCK_ELITEMODE_LEVEL = 16;
    public const int UNLOCK_SOLOMODE_LEVEL = 20;

    public const int SURVIVAL_DIFFICULTY_THRESHOLD_0 = 6;
    public const int SURVIVAL_DIFFICULTY_THRESHOLD_1 = 12;
    public const int SURVIVAL_DIFFICULTY_THRESHOLD_2 = 18;
    public const int SURVIVAL_DIFFICULTY_THRESHOLD_3 = 24;
    public const int SURVIVAL_DIFFICULTY_THRESHOLD_4 = 30;
    public const int SURVIVAL_DIFFICULTY_THRESHOLD_5 = 35;

    // Hero level constants
    public int HERO_LEVELUP_XP_PARAM = 100;
    public int HERO_EVOLVE_SOULDSTONE_PARAM = 1;
    public int HERO_EVOLVE_COIN_PARAM = 1000;
    public int HERO_RESETAP_GOLD_PARAM = 1000;
    public int HERO_BADGESPERSKILLPOINT = 10;

    // Item - rune card constants
    public int POWERUP_CARD_START_SLOTS = 1;
    public int POWERUP_CARD_MAX_SLOTS = 3;

    public int POWERUP_MAX_TIER = 4;
    public int POWERUP_UPGRADE_PARAM = 5;

    // MissionReward  
    public int GEMREWARDFORMAXHERO = 300;
    public int GEMREWARDFORMAXHEROPERSTAR = 100;
    public int GEMREWARDFORMAXHEROSTONE = 5;

    // Mission timer
    public int MISSION_REFRESHTIMERBASE = 30 * 60;
    public int MISSION_REFRESHTIMERPERLEVEL = (int)(2.5f * (30 * 60));

    // Daily Reward
    public int VITALITYRECHARGESPERDAY = 24;

    public int MAX_VITALITY = 12;
    public int MAX_STICKETS = 2;
    public int MAX_WTICKETS = 1;
    public int MONTHLYGEM = 20;

    // Cooldown
    public float SwitchHeroCooldown = 1f;

    // constant value
    public int zombie_attr_def_min = -4;

    public int survivalModePickableCoinAmountMultiplier = 3;
    public int survivalModeDroppableCoinAmountMultiplier = 3;
    public int survivalModePhaseTimeBonusCoin = 20;
    public int surviavlModePhaseTimeBonusGem = 1;
    public float survivalModePhaseTimeBonusGemRate = 0.03f;
    public float survivalModePhaseTimeBonusToDifficultyMultiplier = 1f;

    public float HERO_XP_LVL_BASIC = 50;
    public float HERO_XP_LVL_IDCOEFF = 20;
    public float HERO_XP_LVL_ELITECOEFF = 1.5f;
    public float HERO_XP_LVL_PUZZLECOEFF = 0.7f;

    public bool enableKtPlay = true;
    public bool enableRedeemGiftCode = true;

    public static int MAX_FRIEND = 100;

    public List<string> censorshipBundleVersion = new List<string>();

    public GlobalSettings()
    {
        enemyLayer = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("impenetrableEnemy");
        ballLayer = 1 << LayerMask.NameToLayer("Pinball") | 1 << LayerMask.NameToLayer("IgnoreZombiePinball");
        groundLayer = 1 << LayerMask.NameToLayer ("Ground");
        destructable = 1 << LayerMask.NameToLayer ("Destructable");
        flipperLayer = 1 << LayerMask.NameToLayer ("Flipper");
        unwalkableLayer = 1 << LayerMask.NameToLayer ("UnWalkable");
        blockBallLayer = 1 << LayerMask.NameToLayer ("BlockBall_UnblockZombie");
        blockBallOnlyLayer = 1 << LayerMask.NameToLayer("BlockBallOnly");
        blockZombieLayer = 1 << LayerMask.NameToLayer ("UnblockBall_BlockZombie");
        groundSurfaceLayer = 1 << LayerMask.NameToLayer ("GroundSurface");
        uiLayer = 1 << LayerMask.NameToLayer ("UI");
        characterLayer = 1 << LayerMask.NameToLayer ("Character");
        ignoreBallZombieLayer = 1 << LayerMask.NameToLayer ("ignoreBall&Zombie");
        defaultLayer = 1 << LayerMask.NameToLayer ("Default");
        particleLayer = 1 << LayerMask.NameToLayer ("ParticleEffect");
    }

    public IEnumerator Init()
    {
        if (!Singleton<GlobalGameController>.Instance.offlineMode)
        {
            yield return new WaitUntil(()=> Singleton<PlayFabManager>.Instance.playfabTitleData.Count>0);
            string rawJson = string.Empty;
            if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue("GlobalSetting", out rawJson))
            {
                JsonIO.DeserializationAndOverride(this, rawJson);
            }
        }
    }

	public static float AdjustDynamicTextSizeTowardDevice(float result, GlobalGameController.Device device)
    {
        if (device == GlobalGameController.Device.iPhone)
            result *= dynamicTextScaleIPHONEMultiplier;
        return result;
    }

    public static Color GetLevelRatingDegreeColor(LevelRatingDegree degree)
    {
        switch (degree)
        {
            case LevelRatingDegree.easy:
                return new Color(0.3529412f, 0.8823529f, 0.3529412f, 1.0f);
            case LevelRatingDegree.normal:
                return new Color(1.0f, 0.7058824f, 0.0f, 1.0f);
            case LevelRatingDegree.hard:
                return new Color(0.8627451f, 0.07843138f, 0.07843138f, 1.0f);
            case LevelRatingDegree.insane:
                return new Color(0.627451f, 0f, 0f, 1.0f);
            default:
                return Color.grey;
        }
    }

    public static string GetLevelRatingDegreeColorTag(LevelRatingDegree degree)
    {
        switch (degree)
        {
            case LevelRatingDegree.easy:
                return "green";
            case LevelRatingDegree.normal:
                return "orange";
            case LevelRatingDegree.hard:
                return "red";
            case LevelRatingDegree.insane:
                return "brown";
            default:
                return "black";
        }
    }

    public static int SurvivalModeLevelModAmount(int tier)
    {
        int result = Mathf.FloorToInt((tier - 3) / 5) + 1;
        result = Mathf.Clamp(result, 0, 4);
        result -= SurvivalModeSuperLevelModAmount(tier);
        result = Mathf.Clamp(result, 0, 4);
        return result;
    }

    public static int SurvivalModeSuperLevelModAmount(int tier)
    {
        int result = 0;
        if (tier > SURVIVAL_DIFFICULTY_THRESHOLD_4)
        {
            if (tier < SURVIVAL_DIFFICULTY_THRESHOLD_4+2)
            {
                result = 1;
            }
            else 
            {
                switch (tier)
                {
                    case SURVIVAL_DIFFICULTY_THRESHOLD_4 + 2:
                        result = 2;
                        break;
                    case SURVIVAL_DIFFICULTY_THRESHOLD_4 + 3:
                        result = 3;
                        break;
                    case SURVIVAL_DIFFICULTY_THRESHOLD_4 + 4:
                    case SURVIVAL_DIFFICULTY_THRESHOLD_4 + 5:
                        result = 4;
                        break;
                    default:
                        result = 5;
                        break;
                }
            }
        }
        return result;
    }

    public static int SurvivalModeBattleRating(int tier)
    {
        int result = 0;
        if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_4)
        {
            result = tier * 75 + 400;
        }
        else
        {
            result = tier * 100 + 400;
        }
        return result;
    }

    public static float SurvivalModeRewardMultiplier(int tier)
    {
        float result = 0;
        if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_2)
        {
            result = (tier-1) * 0.1f;
        }
        else if (tier<= SURVIVAL_DIFFICULTY_THRESHOLD_3)
        {
            result = SurvivalModeRewardMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_2)+(tier- SURVIVAL_DIFFICULTY_THRESHOLD_2) *0.15f;
        }
        else if(tier<= SURVIVAL_DIFFICULTY_THRESHOLD_4)
        {
            result = SurvivalModeRewardMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_3) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_3) *0.2f;
        }
        else
        {
            result = SurvivalModeRewardMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_4) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_4) * 0.1f;
        }

        return result;
    }

    public static float SurvivalModeZombieExtraAttributeMultiplier(int tier)
    {
        float result = 0;
        if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_0)
        {
            result = (tier-1)*0.05f; //test value
        }
        else if(tier<= SURVIVAL_DIFFICULTY_THRESHOLD_1)
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_0) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_0) * 0.15f; //test value
        }
        else if(tier<= SURVIVAL_DIFFICULTY_THRESHOLD_2)
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_1) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_1) * 0.2f; //test value
        }
        else if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_3)
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_2) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_2) * 0.3f; //test value
        }
        else if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_4)
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_3) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_3) * 0.4f; //test value
        }
        else if (tier <= SURVIVAL_DIFFICULTY_THRESHOLD_5)
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_4) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_4) * 1f; //test value
        }
        else
        {
            result = SurvivalModeZombieExtraAttributeMultiplier(SURVIVAL_DIFFICULTY_THRESHOLD_5) + (tier - SURVIVAL_DIFFICULTY_THRESHOLD_5) * 1.25f; //test value
        }

        return result;
    }
}

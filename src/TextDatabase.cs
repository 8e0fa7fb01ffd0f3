/*
 * Texts are loaded lazily: each typed getter and the lookup go through Loaded. Loaded compares
 * currentLanguage with the language last loaded and reloads on a mismatch, so a language change on
 * the player takes effect at the next read without any call to this class. Load reads the
 * Resources TextAsset and parses it with JsonUtility into TextFile. It then builds the key lookup
 * by reflection from every non-null string field of UIElementData, and finally adds the free-form
 * entries, which replace a named text that shares their key. As a Singleton, the loaded texts
 * survive scene changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's texts in the player's language, read from Resources "Data/Text/&lt;language&gt;"
/// (English when a language has no file). Named texts sit in uielementData, dialogData and
/// gameplayData; uielementDict holds every text by key, the named ones included.
/// </summary>
public class TextDatabase : Singleton<TextDatabase>
{
    /// <summary>
    /// Texts of one challenge as listed in the file; type stays a plain string here and is not
    /// parsed into an enum.
    /// </summary>
    [Serializable]
    public class ChallengeTextData
    {
        public string type;
        public string name;
        public string description;
        public string progress;
    }

    /// <summary>
    /// The capitalised field names are the exact JSON keys, since JsonUtility matches fields by
    /// name.
    /// </summary>
    [Serializable]
    public class LevelDataWiID
    {
        public int ID;
        public string Name;
        public string Desc;
    }

    /// <summary>
    /// A free-form key and text pair, for UI texts that have no named field.
    /// </summary>
    [Serializable]
    public class Entry
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// The layout of a text file.
    /// </summary>
    [Serializable]
    public class TextFile
    {
        /// <summary>
        /// The initialisers matter for the empty TextFile made in Load when no file is read: its
        /// groups exist with null strings, so the typed getters do not return a null group there.
        /// </summary>
        public UIElementData uielementData = new UIElementData();
        public DialogData dialogData = new DialogData();
        public GameplayData gameplayData = new GameplayData();
        /// <summary>
        /// Added to the lookup after the named fields, so an entry overrides a named text of the
        /// same key.
        /// </summary>
        public List<Entry> uielementEntries = new List<Entry>();
    }

    [Serializable]
    public class UIElementData
    {
        /// <summary>
        /// Each field name is both the JSON key read from the file and the key it gets in
        /// uielementDict, so renaming a field changes both and breaks lookups by the old name.
        /// </summary>
        public string SkillDust_d;
        public string attack;
        public string ballmodifier;
        public string battlepower;
        public string bullseye;
        public string bundle_daysRemaining;
        public string bundle_dealCalculation;
        public string bundle_freeAd;
        public string bundle_getDailyFor30Days;
        public string bundle_getInstantly;
        public string bundle_getInstantlyAndDaily;
        public string bundle_monthlyPass;
        public string bundle_tagOff;
        public string challenge_gyro_countdown;
        public string challenge_gyro_hint;
        public string checkinrewards_day_format;
        public string checkinrewards_today;
        public string choosestartinghero;
        public string chooseyourteam;
        public string counter;
        public string crit;
        public string defaultsig;
        public string dodge;
        public string duplicateInfo_costume;
        public string duplicateInfo_hero;
        public string duplicateInfo_heroAndCostume;
        public string ea_collectCostumeTier;
        public string ea_dayLeft;
        public string ea_events;
        public string ea_hourLeft;
        public string ea_info;
        public string ea_minLeft;
        public string ea_noLimit;
        public string ea_rules;
        public string ea_secLeft;
        public string ea_time;
        public string ea_weeklyEvent;
        public string elementalstoryinfo;
        public string elementattack;
        public string energyPriceReset;
        public string energyisfull;
        public string equippableNotice;
        public string error_dataUploading;
        public string error_enterBattle_noHero;
        public string error_enterLevel_normal;
        public string error_evolve_internet;
        public string error_internet;
        public string error_resetCurrency;
        public string error_resetInventory;
        public string error_video;
        public string evolveMaxLevel;
        public string failed;
        public string fatal;
        public string free;
        public string health;
        public string heroBadge;
        public string herostoryinfo;
        public string highlevelattack;
        public string highlevelhealth;
        public string highlevelmagic;
        public string info_pay_cancel;
        public string info_pay_fail;
        public string itemInChallenge;
        public string itemInElite;
        public string itemInStar;
        public string killzombies;
        public string legendary;
        public string lv;
        public string maxed;
        public string moreTicketsIn;
        public string mysteryItem;
        public string newNotice;
        public string noBundles;
        public string nobonus;
        public string normal;
        public string ongoing;
        public string panic;
        public string passive;
        public string prefix_elite;
        public string prefix_master;
        public string purchase;
        public string randomLevelMods;
        public string randomSuperLevelMods;
        public string rare;
        public string recommendedbattlelevel;
        public string reduceDefense;
        public string refreshnow;
        public string resetData;
        public string restartGame;
        public string retry;
        public string skill;
        public string skillcardactualvalue;
        public string skillcardpercent;
        public string skillchangehint;
        public string skillchangehint_friend;
        public string skilloldreplaced;
        public string skip_video;
        public string soldout;
        public string special_dialog_ftl;
        public string specificlevel;
        public string success;
        public string survivalinfo;
        public string survivalzombieattributes;
        public string t_highLvlAttack;
        public string t_highLvlHealth;
        public string t_highLvlMagic;
        public string upgradenow;
        public string upgradesuffix;
        public string warning_RequestTimeout;
        public string weeklyTomorrowTooltip;
        public string youhaveOneball;
        public string youhaveballs;
        public string yourbattlelevel;
        public string z_GlobalRewardMultiplier_b;
        public string z_HeroAttack_b;
        public string z_HeroCritChance_b;
        public string z_HeroCritDamage_b;
        public string z_HeroElement_b;
        public string z_HeroEnergyDropChance_b;
        public string z_HeroFlatAttack_b;
        public string z_HeroFlatElement_b;
        public string z_HeroFlatHealth_b;
        public string z_HeroHealth_b;
        public string z_HeroSkillCooldownReduction_b;
        public string z_ZombieHealthReduction_b;
        public string zombieFury;
        public string zombietonextlv;
        /// <summary>
        /// These lists are not strings, so the reflection pass in Load leaves them out of
        /// uielementDict; they are reached only through uielementData.
        /// </summary>
        public List<SkillMetaData.SkillString> skillStrings = new List<SkillMetaData.SkillString>();
        public List<ChallengeTextData> challenges = new List<ChallengeTextData>();
        public List<LevelDataWiID> levelDataList = new List<LevelDataWiID>();
    }

    [Serializable]
    public class DialogData
    {
        /// <summary>
        /// DialogData mixes plain strings, string arrays and SingleDialogData arrays; none of these
        /// is put into uielementDict.
        /// </summary>
        public SingleDialogData[] buyRevive;
        public string hero_bear_rescued_afraid;
        public string[] hero_general_death;
        public string[] human_ranger_callhelp;
        public string rescue_bear_burn;
        public string rescue_bear_chat1;
        public string rescue_bear_chat2;
        public string rescue_bear_chat3;
        public string rescue_bear_chat4;
        public string rescue_bear_chat5;
        public string rescue_bear_chat6;
        public string rescue_bear_chat7;
        public string rescue_bear_chat8;
        public string rescue_bear_chat9;
        public string rescue_bear_emergency1;
        public string rescue_bear_emergency2;
        public string rescue_bear_good;
        public string rescue_bear_intro;
        public string turotial_midline_intro;
        public string tutorial_aimTutorial_emphasize;
        public string tutorial_aimTutorial_midline2;
        public string tutorial_aimTutorial_midlineKick;
        public string tutorial_changeBall_shootBallIntoIcewall;
        public string tutorial_clown;
        public string tutorial_element_praise;
        public string tutorial_element_selectHero;
        public string tutorial_firstBallDropTutorial;
        public string tutorial_firstTimeMeetBoss;
        public string tutorial_goodjob;
        public string tutorial_tryagain;
        public string tutorial_zombie_shield_back;
        public string tutorial_zombie_shield_intro;
        public SingleDialogData[] zombieshield_good;
    }

    [Serializable]
    public class GameplayData
    {
        /// <summary>
        /// Gameplay texts are reached only through gameplayData; Load does not add them to the
        /// lookup.
        /// </summary>
        public string TalentPassive_DesperateStruggle_speaking;
        public string TalentPassive_IceBlock_speaking;
        public string bang;
    }

    /// <summary>
    /// The parsed file for loadedLanguage; null only until the first access through Loaded.
    /// </summary>
    private TextFile texts;
    /// <summary>
    /// Replaced by a new dictionary on each Load, so a reference taken earlier keeps the previous
    /// language's texts.
    /// </summary>
    private Dictionary<string, string> dict;
    /// <summary>
    /// The requested language, recorded even when the English file was used in its place, so a
    /// missing file does not trigger a reload on every access.
    /// </summary>
    private Language loadedLanguage;

    /// <summary>
    /// The instance is found in the scene or added as a component by Singleton.Instance, not
    /// constructed directly.
    /// </summary>
    protected TextDatabase() { }

    /// <summary>
    /// The player's language; English before the player is loaded (no boot is started for it).
    /// </summary>
    public Language currentLanguage
    {
        get
        {
            // The controller is looked up afresh on each read, so a language set on the player is
            // seen at the next access.
            GlobalGameController game = FindObjectOfType<GlobalGameController>();
            Player player = game == null ? null : game.CurrentPlayer;
            // A missing controller, player or metaInfo all fall back to enUS; for example, with no
            // GlobalGameController in the scene, texts come from the enUS file.
            return player != null && player.metaInfo != null ? player.metaInfo.language : Language.enUS;
        }
    }

    /// <summary>
    /// Each getter runs Loaded, so reading uielementData.attack after a language change returns the
    /// new language's text.
    /// </summary>
    public UIElementData uielementData { get { return Loaded().uielementData; } }
    public DialogData dialogData { get { return Loaded().dialogData; } }
    public GameplayData gameplayData { get { return Loaded().gameplayData; } }

    public Dictionary<string, string> uielementDict
    {
        get
        {
            // Called only to refresh dict; its return value is not needed here.
            Loaded();
            return dict;
        }
    }

    /// <summary>
    /// Custom data keys of catalog items hold the language first, e.g. "enUS_Name".
    /// </summary>
    public string Key_ItemName { get { return currentLanguage + "_Name"; } }
    /// <summary>
    /// Same pattern: with Language.enUS this gives enUS_Description.
    /// </summary>
    public string Key_ItemDescription { get { return currentLanguage + "_Description"; } }

    /// <summary>
    /// Loaded on first use, and again when the player's language changes.
    /// </summary>
    private TextFile Loaded()
    {
        // Read once so the comparison and the load use the same value.
        Language language = currentLanguage;
        // texts is null only before the first load, because Load always leaves a TextFile behind,
        // even on failure.
        if (texts == null || language != loadedLanguage)
        {
            Load(language);
        }
        return texts;
    }

    private void Load(Language language)
    {
        // The path ends in the enum member's name, for example Data/Text/enUS; Resources.Load
        // returns null when no such TextAsset exists.
        TextAsset asset = Resources.Load<TextAsset>("Data/Text/" + language);
        // No second try is made when the missing file was enUS itself.
        if (asset == null && language != Language.enUS)
        {
            asset = Resources.Load<TextAsset>("Data/Text/" + Language.enUS);
        }
        // An asset missing at both paths gives null here, which the check below catches.
        texts = asset == null ? null : JsonUtility.FromJson<TextFile>(asset.text);
        if (texts == null)
        {
            Debug.LogError("Failed to load the texts of " + language);
            // Callers then get null strings instead of a null reference; loadedLanguage is still
            // set, so the failed load is not repeated on each access.
            texts = new TextFile();
        }
        loadedLanguage = language;

        // A fresh dictionary per load keeps no texts of the previous language.
        dict = new Dictionary<string, string>();
        // GetFields with no flags returns the public fields; the type check then keeps only
        // strings, so the three lists are skipped.
        foreach (FieldInfo field in typeof(UIElementData).GetFields())
        {
            // Null strings are left out, so a text missing from the file shows up as a missing key
            // rather than a null value.
            if (field.FieldType == typeof(string) && field.GetValue(texts.uielementData) != null)
            {
                dict[field.Name] = (string)field.GetValue(texts.uielementData);
            }
        }
        // Entries come after the named fields, so an entry keyed attack replaces the attack text
        // in the lookup but not in uielementData; when two entries share a key, the later one
        // wins.
        foreach (Entry entry in texts.uielementEntries)
        {
            dict[entry.key] = entry.value;
        }
    }
}

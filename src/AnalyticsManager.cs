/*
 * Each public method turns its arguments into a detail string and writes one tagged line through
 * Log. The tutorial methods go through LogOnce instead, which keys on event name and detail
 * together, so the same event with a new detail is still written. Within the running process, only
 * the static analyticToggleList blocks repeats. When a GlobalGameController with a current player
 * is found, the key is also copied into that player's meta info list, which this class writes but
 * never reads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Play events for analytics. There is no analytics service: each event is written to the log.
/// Tutorial trigger events are sent once per player (analyticToggleList, kept in the meta info).
/// </summary>
public static class AnalyticsManager
{
    /// <summary>
    /// The enum value's name becomes the detail, so Opt_BallDrop gives the key
    /// "tutorialTrigger:Opt_BallDrop".
    /// </summary>
    public enum tutorialTriggerEvent
    {
        Opt_BallDrop
    }

    /// <summary>
    /// The one-time events already sent.
    /// </summary>
    public static List<string> analyticToggleList = new List<string>();

    private static void Log(string eventName, string details)
    {
        Debug.Log(string.Format("[Analytics] {0}: {1}", eventName, details));
    }

    /// <summary>
    /// Logs the event the first time only, for this player.
    /// </summary>
    private static void LogOnce(string eventName, string details)
    {
        // Example: openGachaTutorial(2) gives "openGachaTutorial:2"; a later call with 3 makes a
        // new key and is logged, while a second call with 2 is not.
        string key = eventName + ":" + details;
        // A repeat returns here, before any scene search, and leaves the player's meta info
        // untouched.
        if (analyticToggleList.Contains(key))
        {
            return;
        }
        // The key is recorded before the player lookup, so the event counts as sent even when no
        // controller or player exists.
        analyticToggleList.Add(key);
        // Searches the loaded objects on every first-time event; with no controller, the meta info
        // is not written.
        GlobalGameController game = Object.FindObjectOfType<GlobalGameController>();
        Player player = game == null ? null : game.CurrentPlayer;
        // The Contains check keeps the meta list free of duplicates when it already holds a key
        // that the static list lacks.
        if (player != null && player.metaInfo != null && !player.metaInfo.analyticToggleList.Contains(key))
        {
            player.metaInfo.analyticToggleList.Add(key);
        }
        Log(eventName, details);
    }

    public static void sendTutorialTriggerEvent(tutorialTriggerEvent triggerEvent)
    {
        LogOnce("tutorialTrigger", triggerEvent.ToString());
    }

    public static void openGachaTutorial(int index)
    {
        LogOnce("openGachaTutorial", index.ToString());
    }

    public static void openSkillCardTutorial(SkillMetaData skill)
    {
        // A null skill throws here, before anything is recorded or logged.
        LogOnce("openSkillCardTutorial", skill.ID);
    }

    public static void equipSkillTutorial(SkillMetaData skill)
    {
        LogOnce("equipSkillTutorial", skill.ID);
    }

    public static void addToDeckTutorial(int heroId)
    {
        LogOnce("addToDeckTutorial", heroId.ToString());
    }

    public static void levelStartEvent(UI_PrebattlePanelScript prebattlePanel)
    {
        // A panel without a current level point logs "no level" instead of throwing.
        LevelPointProgressData level = prebattlePanel.curLevelPoint == null ? null : prebattlePanel.curLevelPoint.LevelProgressData;
        Log("levelStart", level == null ? "no level" : "level " + level.id);
    }

    public static void stageStartEvent(BattleController battle)
    {
        Log("stageStart", "stage " + battle.CurrentStageId);
    }

    public static void stageEndEvent(BattleController battle)
    {
        Log("stageEnd", "stage " + battle.CurrentStageId);
    }

    public static void levelOverEvent(BattleController battle)
    {
        // The level comes from the controller's current level point, not from the battle; a null
        // level is printed as 0.
        LevelPointProgressData level = Singleton<GlobalGameController>.Instance.currentLevelPointData;
        Log("levelOver", string.Format("level {0}, stage {1}, difficulty {2}", level == null ? 0 : level.id, battle.CurrentStageId, battle.CurrentDifficulty));
    }

    public static void gachaPurchaseEvent(GatchaResult result, string gachaType)
    {
        Log("gachaPurchase", gachaType);
    }

    public static void storePurchaseEvent(string itemId, string currency, int price)
    {
        Log("storePurchase", string.Format("{0} for {1} {2}", itemId, price, currency));
    }

    public static void onPromotionShownEvent(int promotionId, string itemId)
    {
        Log("promotionShown", string.Format("{0} ({1})", promotionId, itemId));
    }

    public static void milestoneEventHeroLevel(int heroId, int level)
    {
        Log("heroLevel", string.Format("hero {0} level {1}", heroId, level));
    }

    public static void milestoneEventHeroEvolve(int heroId, int tier)
    {
        Log("heroEvolve", string.Format("hero {0} tier {1}", heroId, tier));
    }
}

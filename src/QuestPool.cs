/*
 * Hands game events to the quests that are live now. Quests is rebuilt on every read from
 * ActivityPool's active events, so each call walks every event and activity. Init copies saved
 * progress into those quests by id, savePlayerQuestData writes it back, and resetData zeroes it.
 * Each advance method keeps only one quest kind through an as cast. Counter, unique and research
 * quests are also matched on their type enum here, while the other kinds get the event through
 * their own method, which decides whether it counts.
 */
using System.Collections.Generic;

/// <summary>
/// Hands game events to the live quests: those of the quest activities in the active events of
/// ActivityPool. Their progress is kept in the save under questProgress.
/// </summary>
public class QuestPool : Singleton<QuestPool>
{
    /// <summary>
    /// Set to true only by Init; nothing in this class sets it back to false.
    /// </summary>
    public bool initialized = false;

    protected QuestPool() { }

    /// <summary>
    /// The quests of every active event, in event order.
    /// </summary>
    public List<Quest> Quests
    {
        // A new list is built on every read, but the Quest objects in it are shared, so progress
        // set through it stays on the quests.
        get
        {
            List<Quest> quests = new List<Quest>();
            foreach (EventActivity ea in Singleton<ActivityPool>.Instance.activities)
            {
                // Quests of inactive events are skipped, so they are not advanced, saved or reset.
                if (!ea.isEventActive)
                {
                    continue;
                }
                foreach (Activity act in ea.activities)
                {
                    // Activities that are not quest activities, and quest activities with no
                    // quest, are skipped.
                    Activity_Quest aq = act as Activity_Quest;
                    if (aq != null && aq.myQuest != null)
                    {
                        quests.Add(aq.myQuest);
                    }
                }
            }
            return quests;
        }
    }

    /// <summary>
    /// Restores the saved progress of the quests known now, matched by quest id.
    /// </summary>
    public void Init()
    {
        List<Quest.ProgressData> saved = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questProgress.quests;
        foreach (Quest quest in Quests)
        {
            // If several saved entries share an id, the first one wins. A quest with no entry
            // keeps its current progress. Saved values are set without clamping, so a stored 12
            // against a target of 10 stays 12.
            Quest.ProgressData data = saved.Find(p => p.id == quest.id);
            if (data != null)
            {
                quest.setProgressInteger(data.progress);
            }
        }
        initialized = true;
    }

    /// <summary>
    /// Writes the progress of the live quests into the save, keeping saved entries of quests not
    /// live now.
    /// </summary>
    public void savePlayerQuestData()
    {
        List<Quest.ProgressData> saved = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questProgress.quests;
        foreach (Quest quest in Quests)
        {
            Quest.ProgressData data = saved.Find(p => p.id == quest.id);
            // A live quest with no entry gets a new one appended; two live quests sharing an id
            // write to the same entry, and the last one wins.
            if (data == null)
            {
                data = new Quest.ProgressData { id = quest.id };
                saved.Add(data);
            }
            data.progress = quest.getProgressInteger();
        }
    }

    public void resetData()
    {
        foreach (Quest quest in Quests)
        {
            quest.setProgressInteger(0);
        }
        // Unlike savePlayerQuestData, this also drops the saved entries of quests that are not
        // live now.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questProgress.quests.Clear();
    }

    public void advanceSimpleCounterQuests(int amount, SimpleCounterQuest.countType type)
    {
        foreach (Quest quest in Quests)
        {
            SimpleCounterQuest q = quest as SimpleCounterQuest;
            // advance stops at the target: progress 8, target 10, amount 5 gives 10.
            if (q != null && q.myType == type)
            {
                q.advance(amount);
            }
        }
    }

    public void advanceSpecialUniqueQuests(int amount, SpecialUniqueQuest.countType type)
    {
        foreach (Quest quest in Quests)
        {
            SpecialUniqueQuest q = quest as SpecialUniqueQuest;
            if (q != null && q.myType == type)
            {
                q.advance(amount);
            }
        }
    }

    public void advanceResearchQuests(int amount, researchQuest.researchType type)
    {
        foreach (Quest quest in Quests)
        {
            researchQuest q = quest as researchQuest;
            if (q != null && q.myType == type)
            {
                q.advance(amount);
            }
        }
    }

    public void advanceCollectQuests(collectQuest.collectType type, int amount)
    {
        foreach (Quest quest in Quests)
        {
            collectQuest q = quest as collectQuest;
            if (q != null)
            {
                // Every collect quest receives the event, and its collect method decides whether
                // the type counts; the kill, skill, combo, effect and level quests below work the
                // same way.
                q.collect(type, amount);
            }
        }
    }

    public void advanceBattleEffectQuest(int amount, BattleEffectName effect, BattleEffectQuest.countType type)
    {
        foreach (Quest quest in Quests)
        {
            BattleEffectQuest q = quest as BattleEffectQuest;
            if (q != null)
            {
                q.count(amount, effect, type);
            }
        }
    }

    public void advanceLevelCompleteQuests(int amount, HeroSequence heroSequence, levelCompleteQuest.completeType type, LevelDifficulty difficulty, LevelMode mode, BattleController.Result result, int heroDeaths, int skillUses, int damageReceived, int propsDestroyed, int ballLoss, int levelRating, int tier = 0)
    {
        foreach (Quest quest in Quests)
        {
            levelCompleteQuest q = quest as levelCompleteQuest;
            if (q != null)
            {
                q.complete(amount, heroSequence, type, difficulty, mode, result, heroDeaths, skillUses, damageReceived, propsDestroyed, ballLoss, levelRating, tier);
            }
        }
    }

    public void advanceKillQuests(DamagableLogic dead, LevelMode mode)
    {
        foreach (Quest quest in Quests)
        {
            killQuest q = quest as killQuest;
            if (q != null)
            {
                q.kill(dead, mode);
            }
        }
    }

    public void advanceHeroSkillQuests(int heroId, int amount, string skillGenre)
    {
        foreach (Quest quest in Quests)
        {
            heroSkillQuest q = quest as heroSkillQuest;
            if (q != null)
            {
                q.cast(heroId, amount, skillGenre);
            }
        }
    }

    public void advanceComboQuests(int combo)
    {
        foreach (Quest quest in Quests)
        {
            comboQuest q = quest as comboQuest;
            if (q != null)
            {
                q.combo(combo);
            }
        }
    }

    public void advanceHeroDeathQuests(int amount)
    {
        foreach (Quest quest in Quests)
        {
            if (quest is heroDeathQuest)
            {
                // Death quests are advanced with no further filter.
                quest.advance(amount);
            }
        }
    }
}

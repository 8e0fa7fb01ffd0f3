/*
 * A quest that advances from finished battles. complete receives each battle's numbers and
 * advances only when the reported kind equals myType and every restriction set on the quest holds.
 * getFormatConditions turns the same restrictions into display lines, added after those the base
 * Quest class gives. ConditionKey appends myType to a fixed prefix, so each kind has its own text
 * key.
 */
using System.Collections.Generic;

/// <summary>
/// Finish levels, survival phases or tiers, or reach scores, optionally under restrictions. An
/// empty list or a negative limit places no restriction.
/// </summary>
[System.Serializable]
public class levelCompleteQuest : Quest
{
    public enum completeType
    {
        level,
        score,
        specificLevels,
        phase,
        tier
    }

    public completeType myType;
    public List<LevelDifficulty> difficulties = new List<LevelDifficulty>();
    public List<LevelMode> modes = new List<LevelMode>();
    /// <summary>
    /// For specificLevels: the level point ids that count.
    /// </summary>
    public List<int> levels = new List<int>();
    /// <summary>
    /// Defaults to true, so a lost battle fails complete unless a quest turns this off.
    /// </summary>
    public bool mustWin = true;
    /// <summary>
    /// 0 means any team; otherwise a hero with this ID must be in the battle's hero sequence.
    /// </summary>
    public int requiredHeroId;
    /// <summary>
    /// A negative limit is ignored, while 0 demands none: maxHeroDeaths 0 rejects a battle with one
    /// death.
    /// </summary>
    public int maxHeroDeaths = -1;
    public int maxSkillUses = -1;
    public int maxDamageReceived = -1;
    public int maxBallLoss = -1;
    /// <summary>
    /// These minimums compare with &lt;, so the default 0 passes any count of zero or more.
    /// </summary>
    public int minPropsDestroyed;
    public int minLevelRating;
    public int minTier;

    /// <summary>
    /// Advances when the finished battle meets every restriction. For specificLevels the amount is
    /// the level id, and a listed one counts once.
    /// </summary>
    public void complete(int amount, HeroSequence heroSequence, completeType type, LevelDifficulty difficulty, LevelMode mode, BattleController.Result result, int heroDeaths, int skillUses, int damageReceived, int propsDestroyed, int ballLoss, int levelRating, int tier)
    {
        // One failed check drops the whole call, so with mustWin set a loss never counts, however
        // good its other numbers.
        if (type != myType
            || (difficulties.Count > 0 && !difficulties.Contains(difficulty))
            || (modes.Count > 0 && !modes.Contains(mode))
            || (mustWin && result != BattleController.Result.win)
            || (requiredHeroId != 0 && !heroSequence.heros.Exists(h => h.ID == requiredHeroId))
            || (maxHeroDeaths >= 0 && heroDeaths > maxHeroDeaths)
            || (maxSkillUses >= 0 && skillUses > maxSkillUses)
            || (maxDamageReceived >= 0 && damageReceived > maxDamageReceived)
            || (maxBallLoss >= 0 && ballLoss > maxBallLoss)
            || propsDestroyed < minPropsDestroyed
            || levelRating < minLevelRating
            || tier < minTier)
        {
            return;
        }
        // Here amount is a level id, not a count: id 12 with levels [3, 12] advances by 1, while
        // id 7 advances nothing.
        if (type == completeType.specificLevels)
        {
            if (levels.Contains(amount))
            {
                advance(1);
            }
            return;
        }
        // Other kinds pass the reported amount itself to advance, so for score the amount is the
        // score reached.
        advance(amount);
    }

    /// <summary>
    /// Starts from the base list and adds one localized line for each restriction in force, using
    /// the same rules as complete: an empty list or a negative limit adds nothing.
    /// </summary>
    public override List<string> getFormatConditions(bool includePrimary)
    {
        List<string> conditions = base.getFormatConditions(includePrimary);
        if (difficulties.Count > 0)
        {
            conditions.Add(Text("quest_condition_difficulty", string.Join(", ", difficulties)));
        }
        if (modes.Count > 0)
        {
            conditions.Add(Text("quest_condition_mode", string.Join(", ", modes)));
        }
        if (levels.Count > 0)
        {
            conditions.Add(Text("quest_condition_levels", string.Join(", ", levels)));
        }
        if (maxHeroDeaths >= 0)
        {
            conditions.Add(Text("quest_condition_maxHeroDeaths", maxHeroDeaths));
        }
        if (maxSkillUses >= 0)
        {
            conditions.Add(Text("quest_condition_maxSkillUses", maxSkillUses));
        }
        if (maxDamageReceived >= 0)
        {
            conditions.Add(Text("quest_condition_maxDamageReceived", maxDamageReceived));
        }
        if (maxBallLoss >= 0)
        {
            conditions.Add(Text("quest_condition_maxBallLoss", maxBallLoss));
        }
        if (minPropsDestroyed > 0)
        {
            conditions.Add(Text("quest_condition_minPropsDestroyed", minPropsDestroyed));
        }
        if (minTier > 0)
        {
            conditions.Add(Text("quest_condition_minTier", minTier));
        }
        return conditions;
    }

    /// <summary>
    /// Gives one key per kind, such as "quest_levelCompleteQuest_score" when myType is score.
    /// </summary>
    protected override string ConditionKey
    {
        get { return "quest_levelCompleteQuest_" + myType; }
    }
}

using System.Collections.Generic;

/// <summary>
/// Base of the quests: a counter that completes on reaching targetAmount. The quest kinds decide
/// which game events advance it; QuestPool hands the events to every live quest.
/// </summary>
[System.Serializable]
public abstract class Quest
{
    public string id = string.Empty;
    public int targetAmount = 1;
    public int progress;

    public bool IsComplete
    {
        get { return progress >= targetAmount; }
    }

    public int getProgressInteger()
    {
        return progress;
    }

    public void setProgressInteger(int value)
    {
        progress = value;
    }

    /// <summary>
    /// Adds to the counter, stopping at the target.
    /// </summary>
    public void advance(int amount)
    {
        progress = System.Math.Min(targetAmount, progress + amount);
    }

    /// <summary>
    /// The text key of what the quest asks, e.g. "quest_SimpleCounterQuest_UseGacha".
    /// </summary>
    protected abstract string ConditionKey { get; }

    /// <summary>
    /// The main condition with its target, from the text entry of ConditionKey.
    /// </summary>
    public string getFormatPrimaryCondition()
    {
        return Text(ConditionKey, targetAmount);
    }

    /// <summary>
    /// One line per condition: the primary one first when asked for, then the restrictions of the
    /// quest kind.
    /// </summary>
    public virtual List<string> getFormatConditions(bool includePrimary)
    {
        List<string> conditions = new List<string>();
        if (includePrimary)
        {
            conditions.Add(getFormatPrimaryCondition());
        }
        return conditions;
    }

    /// <summary>
    /// The text entry of the key formatted with the arguments; the key itself when there is none.
    /// </summary>
    protected static string Text(string key, params object[] args)
    {
        string format;
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(key, out format))
        {
            format = key;
        }
        return string.Format(format, args);
    }

    /// <summary>
    /// Saved progress of one quest.
    /// </summary>
    [System.Serializable]
    public class ProgressData
    {
        public string id;
        public int progress;
    }
}

/*
 * Keeps the player's tracked statistics as a list of name/value pairs that is shared by reference
 * with the current save's savedStatistics, so each change is already in the save. Init must run
 * first: it adopts the saved list, adds a zero entry for each enum member it lacks and drops
 * entries whose name is not a defined member, or else builds a fresh list. The add, set, sub and
 * highest setters change matching entries and then raise onStatChanged. Statistics without the
 * "S_" prefix become PlayFab StatisticUpdate records, and replaceUnderscores turns names into
 * display text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


public class Statistics : Singleton<Statistics>
{
	[Serializable]
	//Statistic Tracking Functions
	public class trackValue : IComparable<trackValue>
	{
		public trackedStatistic statisticName;
		public int value;

		public trackValue(trackedStatistic name, int amount)
		{
			statisticName = name;
			value = amount;
		}
		public trackValue() { }

		/// <summary>
		/// Orders by statisticPriority with higher numbers first: Phase (9) against Battle_Power
		/// (3) gives 3.CompareTo(9), a negative result, so Phase sorts first. A prioritized entry
		/// comes before an unprioritized one, and an unprioritized this always returns 1.
		/// </summary>
		public int CompareTo(trackValue other)
		{
			if (statisticPriority.ContainsKey(statisticName)) {
				if (statisticPriority.ContainsKey(other.statisticName))
					return statisticPriority[other.statisticName].CompareTo(statisticPriority[statisticName]);
				return -1;
			} else{
				return 1;
			}
		}

	}

	public static int normalZombValue = 1;
	public static int eliteZombValue = 3;
	public static int masterZombValue = 12;

	/// <summary>
	/// Only these four members have a priority; every other member falls into the unprioritized
	/// branch of CompareTo.
	/// </summary>
	public static Dictionary<trackedStatistic, int> statisticPriority = new Dictionary<trackedStatistic, int>() {
		{ trackedStatistic.S_Highest_Survival_Phase, 9 },
		{ trackedStatistic.S_Highest_Survival_Score, 8 },
		{ trackedStatistic.Zombie_Score, 1 },
		{ trackedStatistic.Battle_Power, 3 }
	};

	public List<trackValue> stats;

	public enum trackedStatistic
	{
		S_Zombies_Killed,
		S_Elite_Zombies_Killed,
		S_Gold_Collected,
		S_Gems_Collected,
		S_Highest_Survival_Phase,
		S_Highest_Survival_Score,
		Zombie_Score,
        Battle_Power
	}
    /// <summary>
    /// Raised after every setter with the name passed in, even when no entry matched or the value
    /// did not change.
    /// </summary>
    public delegate void OnStatChanged(trackedStatistic ts);
    public static event OnStatChanged onStatChanged;

    public void Init()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics.Count > 0)
        {
            // Adopted by reference, so later edits to stats change the save's list directly.
            stats = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics;
            foreach (trackedStatistic ts in Enum.GetValues(typeof(trackedStatistic)))
            {
                bool isInList = false;
                foreach (trackValue tv in stats)
                {
                    if (tv.statisticName == ts)
                    {
                        isInList = true;
                    }
                }
                if (!isInList)
                {
                    stats.Add(new trackValue(ts, 0));
                }
            }
            {
                // Removals are gathered first because removing from stats inside its own foreach
                // would throw InvalidOperationException. An entry survives only if its name equals
                // a defined member; a saved numeric value with no member is dropped.
                List<trackValue> trimList = new List<trackValue>();
                foreach (trackValue ss in stats)
                {
                    bool stillExists = false;
                    foreach (trackedStatistic ts in Enum.GetValues(typeof(trackedStatistic)))
                    {
                        if (ss.statisticName == ts)
                        {
                            stillExists = true;
                        }
                    }

                    if (!stillExists)
                        trimList.Add(ss);
                }
                foreach (trackValue tv in trimList)
                {
                    stats.Remove(tv);
                }
            }
        }
        else
        {
            Debug.Log("Statistics:Player save doesn't contain any statistics or is empty, creating new list");
            stats = new List<trackValue>();
            foreach (trackedStatistic ts in Enum.GetValues(typeof(trackedStatistic)))
            {
                stats.Add(new trackValue(ts, 0));
            }
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
    }
	public void resetStatistics(){
		// After Init savedStatistics is the same list as stats, so both clears empty one list. The
		// loop then refills every member with 0, and no onStatChanged is raised.
		stats.Clear ();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics.Clear();
        foreach (trackedStatistic ts in Enum.GetValues(typeof(trackedStatistic)))
		{
			bool isInList = false;
			foreach (trackValue tv in stats)
			{
				if (tv.statisticName == ts)
				{
					isInList = true;
				}
			}
			if (!isInList)
			{
				stats.Add(new trackValue(ts, 0));
            }
		}
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
    }
    public static trackedStatistic convertStringToStat(string text)
    {
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // member.
        return (trackedStatistic)Enum.Parse(typeof(trackedStatistic), text);
    }
    public void suTestMethod()
    {
        createStatisticUpdateList();
    }
    public PlayFab.ClientModels.StatisticUpdate[] createStatisticUpdateList()
    {
        // Two passes: the first counts entries without the "S_" prefix so the array is sized
        // exactly, and the second fills it. With the current enum these are Zombie_Score and
        // Battle_Power.
        int statsToShow = 0;
        foreach(Statistics.trackValue ss in stats)
        {
            string firstTwo = ss.statisticName.ToString().Substring(0, 2);
            if (firstTwo != "S_")
                statsToShow++;
        }
        PlayFab.ClientModels.StatisticUpdate[] retSU = new PlayFab.ClientModels.StatisticUpdate[statsToShow];
        int upTo = 0;
        foreach (Statistics.trackValue ss in stats)
        {
            string firstTwo = ss.statisticName.ToString().Substring(0, 2);
            if (firstTwo != "S_")
            {
                retSU[upTo] = new PlayFab.ClientModels.StatisticUpdate();
                retSU[upTo].StatisticName = ss.statisticName.ToString();
                retSU[upTo].Value = ss.value;
                upTo++;
            }
        }
        return retSU;
    }

    public int getValue(trackedStatistic name){
		// Missing names read as 0 rather than throwing.
		trackValue temp = stats.Find((tv) => tv.statisticName == name);
		if (temp == null) {
			return 0;
		}
		return temp.value;
	}

	public void addValue(trackedStatistic name, int amount){
		// Changes every entry with that name; if none matches, nothing changes but the event still
		// fires.
		foreach (trackValue tv in stats)
		{
			if (tv.statisticName == name)
			{
				tv.value += amount;
			}
		}
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats; 
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }
	public void setValue(trackedStatistic name, int amount){
		foreach (trackValue tv in stats)
		{
			if (tv.statisticName == name)
			{
				tv.value = amount;
			}
		}
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }
	public void setHighestValue(trackedStatistic name, int amount){
		foreach (trackValue tv in stats)
		{
			if (tv.statisticName == name)
			{
				// Only raises the stored value, so a lower amount leaves the record as it is.
				if (amount > tv.value) {
					tv.value = amount;
				}
			}
		}
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }
	public void subValue(trackedStatistic name, int amount){
		// No floor is applied, so values can go below zero.
		foreach (trackValue tv in stats)
		{
			if (tv.statisticName == name)
			{
				tv.value -= amount;
			}
		}
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }

	//formating
	public static string replaceUnderscores(string inputString)
	{
		// Strips "S_", then "Highest_", then turns underscores into spaces:
		// "S_Highest_Survival_Phase" becomes "Highest_Survival_Phase", then "Survival_Phase", then
		// "Survival Phase". The input must have at least 2 characters, and at least 8 after the
		// first strip, or Substring throws ArgumentOutOfRangeException.
		if (inputString.Substring(0,2) == "S_")
		{
			inputString = inputString.Substring(2);
		}
		if (inputString.Substring(0,8) == "Highest_")
		{
			inputString = inputString.Substring(8);
		}
		return inputString.Replace('_',' ');
	}
}

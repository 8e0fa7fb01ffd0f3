/*
 * Builds conditions from a type name and a data string: CreateCondition prefixes the name with
 * "Condition_", creates that class by reflection and calls its Init, which reads the data through
 * PlayFabManager.deserializeString. If creation or Init fails, a Condition_AlwaysFail is returned
 * instead. MeetCondition reads current player state each time it is called. GetDescription looks
 * up text keyed by the runtime type name, and subclasses insert their numbers with string.Format.
 */
using System;
using System.Collections.Generic;
using jp.valtalin.minihero;

public abstract class Condition {
	private const string prefix_condition = "Condition_";

	public abstract bool Init(string data);

	public abstract bool MeetCondition();

	public virtual string GetDescription() {
		string description = string.Empty;
		// The key is the full type name, such as "Condition_FinishLevel"; a missing key leaves
		// description null.
		Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(GetType().ToString(), out description);
		return description;
	}

	/// Creates the condition of <c>Type.type</c>.
	/// Returns a temporary condition that always fails (<c>Condition_AlwaysFail</c>) if data initialization failed
	public static Condition CreateCondition(string type, string data) {
		Condition condition = null;

		string s = prefix_condition + type;

		// With throwOnError and ignoreCase set, the name matches regardless of case, and an
		// unknown name throws TypeLoadException rather than reaching the AlwaysFail fallback.
		Type t = Type.GetType(s, true, true);
		if (typeof(Condition).IsAssignableFrom(t)) {
			try {
				object conditionObj = Activator.CreateInstance(t);
				condition = (Condition)conditionObj;
			} catch (System.MissingMethodException e) {
				UnityEngine.Debug.LogErrorFormat("Failed to create condition of Type {0}, exception {1}", type, e);
			}
		} else {
			UnityEngine.Debug.LogErrorFormat("Failed to create condition of Type {0}, the class Type {1} is not an inheritted class of Condition", type, t.ToString());
		}

		// Both a null condition and a false Init lead to the AlwaysFail fallback.
		if (condition != null && condition.Init(data)) {
			return condition;
		} else {
			UnityEngine.Debug.LogErrorFormat("The condition <{0}> is not initialized correctly, return an AlwaysFail Condition", type);
			return new Condition_AlwaysFail();
		}
	}
}

/// A custom condition that always fails
public class Condition_AlwaysFail : Condition {
	public Condition_AlwaysFail() {
	}

	string overrideDescriptionKey;

	public override bool Init(string data) {
		try {
			// Read in the overrideDescriptionKey
			Dictionary<string, string> dict = PlayFabManager.deserializeString(data);
			dict.TryGetValue("descriptionKey", out overrideDescriptionKey);
		} catch (Exception e) {
			UnityEngine.Debug.LogError(e);
			// Swallow the error
		}

		// Returns true even when the data could not be read, leaving the description key null.
		return true;
	}

	public override string GetDescription() {
		string description = string.Empty;

		// Without a key the description stays empty.
		if (!string.IsNullOrEmpty(overrideDescriptionKey)) {
			Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(overrideDescriptionKey, out description);
		}
	
		return description;
	}

	public override bool MeetCondition() {
		return false;
	}
}

/// A custom condition that always Success
public class Condition_AlwaysSuccess : Condition {
	public Condition_AlwaysSuccess() {
	}
	
	public override bool Init(string data) {
		return true;
	}
	
	public override bool MeetCondition() {
		return true;
	}

}

public class Condition_BadgeAmount : Condition {
	public Condition_BadgeAmount() { }

	private int heroId;
	public int conditionThreshold {
		get { return threshold; }
		set { threshold = value; }
	}
	private int threshold;
	
	public override bool Init(string data) {
		try {
			Dictionary<string, string> dict = PlayFabManager.deserializeString(data);
			string strHeroID = string.Empty;
			string strThreshold = string.Empty;
			
			// Both heroId and threshold must be present and parse as integers; otherwise Init
			// returns false.
			if (dict.TryGetValue("heroId", out strHeroID) && Int32.TryParse(strHeroID, out heroId) &&
				dict.TryGetValue("threshold", out strThreshold) && Int32.TryParse(strThreshold, out threshold)) {
				return true;
			}
		} catch(Exception e) {
			UnityEngine.Debug.LogError(e);
			return false;
		}
		return false;
	}
	
	public override string GetDescription() {
		string description = base.GetDescription();
		try{
			// Example: text "Clear {0} solo levels" with threshold 5 gives "Clear 5 solo levels";
			// a malformed format string returns the text as it is.
			return string.Format(description, threshold);
		} catch {
			//swallow error
			return description;
		}
	}
	
	public override bool MeetCondition() {
		Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(heroId);
		// A hero missing from the inventory fails the condition.
		if (hero != null && hero.FinishedSoloLevelAmount >= threshold) {
			return true;
		}
		return false;
	}
}

public class Condition_FinishLevel : Condition {
	public Condition_FinishLevel() { }
	
	private int level;
	public int conditionLevel {
		get { return level; }
		set { level = value; }
	}
	
	public override bool Init(string data) {
		try {
			Dictionary<string, string> dict = PlayFabManager.deserializeString(data);
			string thresString = string.Empty;
			
			if (dict.TryGetValue("level", out thresString) && Int32.TryParse(thresString, out level)) {
				return true;
			}
		} catch(Exception e) {
			UnityEngine.Debug.LogError(e);
			return false;
		}
		return false;
	}
	
	public override string GetDescription() {
		string description = base.GetDescription();
		try{
			return string.Format(description, level);
		} catch {
			//swallow error
			return description;
		}
	}
	
	public override bool MeetCondition() {
		// Met once farthestLevelPointId reaches level: 7 meets level 5, and 4 does not.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= level) {
			return true;
		}
		return false;
	}
}

public class Condition_MaxEnergy : Condition {
	public Condition_MaxEnergy() { }
	
	public override bool Init(string data) {
		return true;
	}
	
	public override bool MeetCondition() {
		// Outside the scene named "BattleScene" this is always false.
		if (GlobalGameController.currentScene != "BattleScene") {
			return false;
		}
		return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy >= EnergyInventory.maxEnergy;
	}
}

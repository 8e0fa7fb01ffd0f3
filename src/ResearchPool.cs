/*
 * Loads research definitions from the "research" configuration file and indexes them by research
 * type. It then answers which upgrades the current player has unlocked in each research. Init must
 * run before the lookups: it builds the dictionary and adds a default save record for every
 * research type the save lacks. The level stored in the player's save decides how many entries of
 * a research's upgradeList count as unlocked. getConditionUpgradeList feeds getConditionUpgrade,
 * which in turn feeds getInteger and getFloat.
 */
using UnityEngine;
using System.Collections.Generic;


public class ResearchPool : Singleton<ResearchPool> {
    /// <summary>
    /// Kept after loading so SaveResearchDatabase can write the same object back; it is null when
    /// deserialization returned nothing.
    /// </summary>
    ResearchDatabase researchDatabase = null;

    public List<ResearchData> researchs;
    public Dictionary<researchType, ResearchData> researchDictionary;

    protected ResearchPool() {}

	public void Init(){
		LoadResearchDatabase();
		researchs = new List<ResearchData> (researchDatabase.pool);

		researchDictionary = new Dictionary<researchType, ResearchData> ();
		transform.position = Vector3.one * 999;
		foreach (var rData in researchs) {
			var researchData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find ((r) => r.rType == rData.rType);
			//first time load
			if (researchData == null) {
				// A new record starts at level 0, so getUpgrades and getConditionUpgradeList
				// return nothing for this type until its saved level rises.
				researchMetaData researchMetaData = new researchMetaData ();
				researchMetaData.cardLevel = 0;
				researchMetaData.isNew = true;
				researchMetaData.rAmount = 0;
				researchMetaData.rType = rData.rType;
				Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Add (researchMetaData);
			}
			// Dictionary.Add throws on a repeated key, so each rType may appear only once in the
			// pool.
			researchDictionary.Add (rData.rType, rData);
		}
		// From here on only researchDictionary holds the definitions; researchs stays empty.
		researchs.Clear ();
    }

    public List<upgradeType> getUpgrades(researchType rType)
    {
        List<upgradeType> upgrades = new List<upgradeType>();

        // rType must be a key; the indexer throws for a missing one, so the null test only covers
        // a key mapped to null.
        ResearchData data = researchDictionary[rType];
        if (data == null)
        {
            return upgrades;
        }

        int level = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rType);
        // Level n unlocks the first n entries: level 2 yields upgradeList[0] and upgradeList[1]. A
        // level above the array length throws.
        for (int i = 0; i < level; i++)
        {
            upgrades.Add(data.upgradeList[i].paramEnum);
        }

        return upgrades;
    }

    public ConditionUpgrade[] getConditionUpgradeArray(researchType rType)
    {
        return researchDictionary[rType].upgradeList;
    }

    public List<ConditionUpgrade> getConditionUpgradeList(researchType rType)
    {
        ResearchData data;
        List<ConditionUpgrade> conditionUpgrades = new List<ConditionUpgrade>();

        if (researchDictionary != null)
            data = researchDictionary[rType];
        else
            return conditionUpgrades;

        if (data == null)
        {
            return conditionUpgrades;
        }

        int level = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getResearchLevel(rType);
        // Walking from the highest unlocked index down keeps only the latest entry for each
        // paramEnum. With [A=1, B=2, A=5] and level 3 the result is [A=5, B=2]; with level 0 it is
        // empty.
        for (int i = level-1; i >= 0; i--)
        {
            if (conditionUpgrades.Find((cu) => cu.paramEnum == data.upgradeList[i].paramEnum) == null)
            {
                conditionUpgrades.Add(data.upgradeList[i]);
            }
        }

        return conditionUpgrades;
    }

    public ConditionUpgrade getConditionUpgrade(researchType rType, upgradeType uType)
    {
        List<ConditionUpgrade> conditionUpgrades = getConditionUpgradeList(rType);

        foreach (ConditionUpgrade conditionUpgrade in conditionUpgrades)
        {
            if (conditionUpgrade.paramEnum == uType)
            {
                return conditionUpgrade;
            }
        }

        // Null means the upgrade type is not among this research's unlocked entries.
        return null;
    }

    public int getInteger(researchType rType, upgradeType uType)
    {
        // Returns 0 when the research is unavailable, the upgrade is not unlocked or paramValue
        // fails to parse, so callers cannot tell these from a stored zero.
        if (isAvailable(rType) == false)
        {
            return 0;
        }

        int retValue = 0;
        ConditionUpgrade conditionUpgrade = getConditionUpgrade(rType, uType);
        if (conditionUpgrade != null && int.TryParse(conditionUpgrade.paramValue, out retValue) == true)
        {
            return retValue;
        }

        return 0;
    }

    public float getFloat(researchType rType, upgradeType uType)
    {
        if (isAvailable(rType) == false)
        {
            return 0;
        }

        float retValue = 0f;
        ConditionUpgrade conditionUpgrade = getConditionUpgrade(rType, uType);
        // Invariant culture makes "1.5" parse the same whatever the device's locale.
        if (conditionUpgrade != null && float.TryParse(conditionUpgrade.paramValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out retValue) == true)
        {
            return retValue;
        }

        return 0f;
    }

    public ResearchData getData(researchType rType)
    {
        return researchDictionary[rType];
    }

    public bool isAvailable(researchType rType)
    {
        // Before Init the dictionary is null, so every research reads as unavailable.
        if (researchDictionary == null)
            return false;
        return researchDictionary[rType].isAvailable;
    }

    public void LoadResearchDatabase() {
        string xmlFile = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("research");
        researchDatabase = XMLIO.Deserialization<ResearchDatabase>(xmlFile);
        if (researchDatabase == null)
            Debug.LogError("Failed to load research database at path: " + ResearchDatabase.path);
    }

    public void SaveResearchDatabase() {
        // Writes to ResearchDatabase.path and does nothing when loading failed.
        if (researchDatabase != null)
            XMLIO.Export<ResearchDatabase>(researchDatabase, ResearchDatabase.path);
    }

}

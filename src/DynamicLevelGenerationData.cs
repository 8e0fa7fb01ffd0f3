/*
 * Serializable per-level settings (mode, day moment, costs, hero limits, challenge and modifier
 * lists, ratings), plus helpers that query them. IsHeroValidForCurrentLevel combines the prebattle
 * difficulty, the level mode, the cleared status from the player's save and the validHeros list.
 * GetRating picks a rating by difficulty, and CompareLevelRatingToHeroRating turns a hero rating
 * into a difficulty degree from their ratio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class DynamicLevelGenerationData {
    //normal settings
    public LevelMode levelMode;
    public bool randomDayMoment;
    public DayMoment dayMoment = DayMoment.noon;
    public int fixedLevelAmount = 4;
    public LevelDifficulty fixedDifficulty;
    public int vitalityCost = 1;
    public float extraZombieAttributeMultiplier;
    public UseHeroMode useHeroMode = UseHeroMode.canUseAllHeros;
    public bool ignoreHeroLimitationAfterOnePlaythrough;
    public List<int> validHeros;
    public BGMAudioLogic.SwitchBGMStyle switchBGMStyle;
    public List<string> loadingImage;
    public bool freeRevive;
    public bool forceRunChallenges;
    public bool supportEliteDifficulty {
        get {
            return starRatingParameters.maxEliteStar > 0;
        }
    }

    public StarRatingDynamicParameters starRatingParameters;
    public List<LevelChallengeData> challengeDataList;
    public int levelModAmount;
    public int superLevelModAmount;
    public List<LevelChallengeData> levelModList;
    public List<LevelChallengeData> superLevelModList;

    //tower & colosseum settings
    public int normal_rating = 1000;
    public int elite_rating = 1000;
    public int survivalTier_min = 1;
    public int survivalTier_max = 40;
    public List<SpecifiedLevelData> specifiedLevels;
    /// <summary>
    /// The lookups below read through this property rather than the field, so a null list becomes
    /// an empty one instead of throwing.
    /// </summary>
    public List<SpecifiedLevelData> SpecifiedLevels {
        get {
            if (specifiedLevels == null) {
                specifiedLevels = new List<SpecifiedLevelData>();
            }
            return specifiedLevels;
        }
    }

    public bool ContainsSpecificLevel(int id) {
        for (int i = 0; i < SpecifiedLevels.Count; i++) {
            SpecifiedLevelData dt = SpecifiedLevels[i];
            if (dt.id == id) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Matches by name, not id, and returns true only for two or more matches, so a unique or
    /// absent name gives false.
    /// </summary>
    public bool ContainsMoreThanOneSameLevel(string name) {
        int count = 0;
        for (int i = 0; i < SpecifiedLevels.Count; i++) {
            var dt = SpecifiedLevels[i];
            if (dt.name == name) {
                count += 1;
            }
        }
        return count > 1;
    }

    /// <summary>
    /// Returns the first entry whose id matches, or null when none does.
    /// </summary>
    public SpecifiedLevelData GetSpecifiedLevelDataByID(int id) {
        for (int i = 0; i < SpecifiedLevels.Count; i++) {
            SpecifiedLevelData dt = SpecifiedLevels[i];
            if (dt.id == id) {
                return dt;
            }
        }
        return null;
    }

    public bool IsHeroValidForCurrentLevel(int heroID) {
        // Negative hero ids are refused in solo difficulty or survival mode before the list is
        // checked.
        if ((UI_PrebattlePanelScript.currentDifficulty == LevelDifficulty.solo || levelMode == LevelMode.survival)
            && heroID < 0) {
            return false;
        }
        var isLevelCleared = false;

        // Any failure reaching the panel, level point or save is logged and treated as not
        // cleared, so the hero list still applies.
        try {
            var panelScript = SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript;
            var currentLevelID = panelScript.curLevelPoint.id;
            LevelStatus status =
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.GetLevelStatus(
                    currentLevelID);
            isLevelCleared = status == LevelStatus.hasFinished;
        }
        catch {
            Debug.LogError("Failed to get the level status.");
        }

        // A hero passes when no list is set or it is empty, when the limit is lifted after the
        // level was cleared, or when the id is listed.
        if (validHeros == null ||
            validHeros.Count == 0 ||
            (ignoreHeroLimitationAfterOnePlaythrough && isLevelCleared == true) ||
            validHeros.FindIndex(h => h == heroID) >= 0) {
            return true;
        }
        return false;
    }

    public int GetRating(LevelDifficulty difficulty) {
        if (difficulty == LevelDifficulty.normal) {
            return normal_rating;
        }
        if (difficulty == LevelDifficulty.elite) {
            return elite_rating;
        }
        // Other difficulties split the higher rating across the hero slots with integer division;
        // for example 1000 and 1200 with 4 slots give 300. Max(1, …) keeps the divisor at least 1.
        return Mathf.Max(normal_rating, elite_rating) / Mathf.Max(1, HeroSequence.MAX_HERO_NUM);
    }

    public LevelRatingDegree CompareLevelRatingToHeroRating(LevelDifficulty difficulty, int heroRating) {
        int ratingTarget = GetRating(difficulty);
        // The float cast avoids integer division; hero rating 700 against 1000 gives 0.7, which is
        // normal, while 200 gives exactly 0.2 and falls to insane because the bound is strict.
        float fraction =(float) heroRating / ratingTarget;
        if (fraction >= 1f) {
            return LevelRatingDegree.easy;
        }
        else if (fraction > 0.6f) {
            return LevelRatingDegree.normal;
        }
        else if (fraction > 0.2f) {
            return LevelRatingDegree.hard;
        }
        else {
            return LevelRatingDegree.insane;
        }
    }
}

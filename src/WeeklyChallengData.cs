using System.Collections.Generic;

/// <summary>
/// A weekly challenge with the stages and difficulty it is played on.
/// </summary>
[System.Serializable]
public class WeeklyChallengData
{
    public LevelChallengeData challengData;
    public List<SpecifiedLevelData> stages = new List<SpecifiedLevelData>();
    public LevelDifficulty difficulty;

    /// <summary>
    /// Replaces the level's stages by as many (at least one) picked at random from this
    /// challenge's stages, and sets its difficulty.
    /// </summary>
    public void GetRandomStage(List<SpecifiedLevelData> specifiedLevels, ref LevelDifficulty fixedDifficulty)
    {
        int count = System.Math.Max(1, specifiedLevels.Count);
        List<SpecifiedLevelData> candidates = new List<SpecifiedLevelData>(stages);
        specifiedLevels.Clear();
        while (specifiedLevels.Count < count && candidates.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, candidates.Count);
            specifiedLevels.Add(candidates[index]);
            candidates.RemoveAt(index);
        }
        fixedDifficulty = difficulty;
    }
}

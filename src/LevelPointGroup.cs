/*
 * Resets the star-rating parameters of every DynamicLevelGenerater under this object and replaces
 * each one's challenge list with a single battleTime challenge whose param1 is "100".
 */
using UnityEngine;

public class LevelPointGroup : MonoBehaviour 
{
	public GameObject eliteStarPrefab;
	public GameObject challengeStarPrefab;

	public void InitLevelStarRatingParameters()
	{
        DynamicLevelGenerater[] dynamicLevelGenerators = GetComponentsInChildren<DynamicLevelGenerater>();

        foreach (DynamicLevelGenerater dynamicLevelGenerater in dynamicLevelGenerators)
        {
            dynamicLevelGenerater.data.starRatingParameters.Init();
            LevelChallengeData TemporaryLevelChallenge = new LevelChallengeData(LevelChallenge.Type.battleTime);
            TemporaryLevelChallenge.param1 = "100";
            dynamicLevelGenerater.data.challengeDataList.Clear();
            dynamicLevelGenerater.data.challengeDataList.Add(TemporaryLevelChallenge);
        }
	}
}

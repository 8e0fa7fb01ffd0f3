/*
 * Links two LevelPoints on the map with a row of stones. When Map raises OnMapInitialized, which
 * it is subscribed to while enabled, Init registers the path with the start point and hides the
 * stones unless the end is finished or unFinished. ActivatePath waits, then reveals the stones one
 * by one only for a justUnlocked end and raises the static OnLevelPathUnlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelPointPath : MonoBehaviour 
{
    [HideInInspector]
    public GameObject stonePrefab;
    
    // The level point which sends out the path
    public LevelPoint startLevelPoint;
    // The level point at the end of the path
	public LevelPoint endLevelPoint;
    public List<GameObject> stones;

    [Tooltip("0 indicates auto")]
    public int stoneNum;

    private float stoneAppearDelay = 0.1f;
    private float stoneAppearDuration = 0.1f;

    public float buildingDropDuration = 2.0f;
    public float buildingDropHeight = 50.0f;
    public float fingerHeight = 15.0f;
    
	public float endlevelPointRadius = 0.45f;
	public float startlevelPointRadius = 0.45f;

    // Triggered when this path is unlocked
    public static event System.Action<LevelPointPath, LevelPoint, LevelPoint> OnLevelPathUnlocked;

    private void OnEnable()
    {
        Map.OnMapInitialized += Map_OnMapInitialized;
    }

    private void OnDisable()
    {
        Map.OnMapInitialized -= Map_OnMapInitialized;
    }

    private void Map_OnMapInitialized(Map obj)
    {
        Init();
    }

    private void Init()
    {
        // The Contains check keeps the path from being added twice if the map initializes more
        // than once.
        if (!startLevelPoint.connectedPaths.Contains(this))
        {
            startLevelPoint.connectedPaths.Add(this);
        }

        if (endLevelPoint == null || endLevelPoint.LevelProgressData == null)
        {
            return;
        }

        // Locked and justUnlocked ends start with hidden stones, so ShowPathCoroutine can reveal
        // them.
        if (endLevelPoint.LevelProgressData.st != LevelStatus.hasFinished && endLevelPoint.LevelProgressData.st != LevelStatus.unFinished)
        {
            foreach (GameObject stoneObject in stones)
            {
                if (stoneObject != null)
                {
                    stoneObject.SetActive(false);
                }
            }
        }

    }

    public void ActivatePath(float duration, float delay)
    {
        StartCoroutine(ShowPathCoroutine(duration, delay));
    }

    IEnumerator ShowPathCoroutine(float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        if(stones.Count > 0)
        {
            // Example: a duration of 1 with 5 stones gives 0.2 seconds between stones; with no
            // stones the 0.1 default stays.
            stoneAppearDelay = duration / stones.Count;
        }
        
        if (endLevelPoint.LevelProgressData.st == LevelStatus.justUnlocked)
        {
            for (int i = 0; i < stones.Count; i++)
            {
                GameObject stoneObject = stones[i];
                stoneObject.gameObject.SetActive(true);
                PathStone stone = stoneObject.GetComponent<PathStone>();
                // Each stone scales up in its own coroutine over stoneAppearDuration while the
                // loop moves on.
                StartCoroutine(stone.ScaleUpWithDelay(0.0f, stoneAppearDuration));
                yield return new WaitForSeconds(stoneAppearDelay);
            }
            yield return new WaitForSeconds(stoneAppearDelay);

            // The event fires one extra interval after the last stone; the null check covers
            // having no subscribers.
            if (OnLevelPathUnlocked != null)
            {
                OnLevelPathUnlocked(this, startLevelPoint, endLevelPoint);
            }
        }


    }
}

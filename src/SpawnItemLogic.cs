/*
 * Drops an item when the object it sits on dies: OnDeath calls SpawnItem. SpawnItem picks a prefab
 * either by one chance roll on specifiedItem or by rolling through items in order. The spawned
 * instance gets its collectible amount fixed and can be collected at once. It is removed if it is
 * energy and the player's tutorial energy flag is off; otherwise it is activated and reported
 * through OnItemActivated.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Instantiate an item that is randomly chosen based on its spawning ratio. Should be used along with a class implementing IDeath interface.
/// </summary>
public class SpawnItemLogic : MonoBehaviour, IDeath
{
    public Vector3 spawnOffset;

    public bool doOverrideSpawnHeight = false;
    public float overrideSpawnHeight = 0.5f;

    public bool spawnRandomly = true;
    public bool collectSpawnedItemInstantly = true;
    /// <summary>
    /// Start sets this to the sum of the item ratios when that sum exceeds 1, and otherwise leaves
    /// it at 1.
    /// </summary>
    private float maxRatio = 1f;

    public SpawnedItem specifiedItem;
    public SpawnedItem[] items;

    /// <summary>
    /// Reference to the recent spawned item.
    /// </summary>
    private GameObject spawnedItemInstance;

    private GameObject targetPrefab;
    private float spawnRatio;

    public Action<SpawnItemLogic, GameObject> OnItemActivated;

    void Start()
    {
        // If the sum value of items' ratio is bigger than 1, then maxRatio set to there value, otherwise 1.
        if (spawnRandomly)
        {
            float sum = 0;
            for (int index = 0; index < items.Length; index++)
            {
                sum += items[index].ratio;
            }
            // For example, ratios 0.6 and 0.7 give 1.3, while ratios 0.2 and 0.3 leave it at 1.
            maxRatio = (sum > 1) ? sum : 1;
        }

    }

    /// <summary>
    /// Call this method when we want to spawn an item.
    /// </summary>
    public void SpawnItem()
    {
        // In non-random mode this stays a fresh SpawnedItem, so the amount below comes from its
        // default value.
        SpawnedItem selectedItem = new SpawnedItem();
        targetPrefab = null;
        if (!spawnRandomly)
        {
            var rand = UnityEngine.Random.Range(0f, 1f);
            // One roll decides: a ratio of 0.25 spawns the specified item about a quarter of the
            // time.
            if (rand <= specifiedItem.ratio)
            {
                targetPrefab = specifiedItem.prefab;
            }
        }
        else
        {
            // Each item gets its own roll in array order and the first success wins, so later
            // items come up less often than their ratio. With 0.3 then 0.5, the second is picked
            // about 0.7 × 0.5 = 0.35 of the time.
            for (int i = 0; i < items.Length; i++)
            {
                float rand = UnityEngine.Random.Range(0f, 1f);
                float range = items[i].ratio;
                if (rand < range)
                {
                    targetPrefab = items[i].prefab;
                    selectedItem = items[i];
                    break;
                }
            }
        }

        if (targetPrefab != null)
        {
            Vector3 spawnPosition = transform.position + spawnOffset;
            if (doOverrideSpawnHeight)
            {
                // Replaces the height from the owner's position and spawnOffset.y.
                spawnPosition.y = overrideSpawnHeight;
            }
            spawnedItemInstance = Instantiate(targetPrefab, spawnPosition, targetPrefab.transform.rotation);
            if (spawnedItemInstance == null)
                return;

            CollectiveItem coll = spawnedItemInstance.GetComponent<CollectiveItem>();
            if (coll != null)
            {
                coll.fixAmount = true;
                // The amount is at least 1, even when the entry's amount is zero or less.
                coll.amount = Mathf.Max(selectedItem.amount, 1);

                if (collectSpawnedItemInstantly)
                    coll.OnDrop();
            }

            // Energy pickups are discarded until tutorialData.energy is set in the current
            // player's save.
            if (spawnedItemInstance.GetComponent<CollectiveEnergy>() != null
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy)
            {
                Destroy(spawnedItemInstance);
                return;
            }

            // Activation and the callback happen only for items that passed the check above.
            ExecuteEvents.Execute<IActive>(spawnedItemInstance, null, (x, y) => x.SetActive(true));

            if (OnItemActivated != null)
                OnItemActivated(this, spawnedItemInstance);
        }
    }

    /// <summary>
    /// Called in Unity Events when the bell is hit.
    /// </summary>
    public void OnDeath(int _deadWay = 0, bool random = true)
    {
        SpawnItem();
    }

    /// <summary>
    /// Called in Unity Events after the last usage of the bell.
    /// </summary>
    public void OnDisappear()
    {
    }
}

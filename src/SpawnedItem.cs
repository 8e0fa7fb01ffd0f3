using UnityEngine;

/// <summary>
/// An item a spawner may produce: its prefab, the chance it is picked and how many come.
/// </summary>
[System.Serializable]
public class SpawnedItem
{
    public GameObject prefab;
    [Range(0, 1)] public float ratio;
    public int amount = 1;
}

using UnityEngine;

/// <summary>
/// A prefab and how many copies of it to make ahead for a GameObjectPool.
/// </summary>
public class PooledObject
{
    public GameObject prefab;
    public int amount;

    public PooledObject(GameObject prefab, int amount)
    {
        this.prefab = prefab;
        this.amount = amount;
    }
}

/*
 * Keeps inactive copies of prefabs in queues keyed by name, so battle objects are reused instead
 * of instantiated again. Every Spawn overload ends in the four-argument Spawn, which takes a
 * resting copy or instantiates a new one named after its prefab. AddObjectToPool deactivates a
 * copy, parents it under the pool and queues it by name. PushToPoolDictionary fills the pool ahead
 * of use through it, and ClearPool destroys everything queued.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle objects kept for reuse, by prefab: Spawn takes a resting copy or makes one;
/// AddObjectToPool puts a copy back to rest under the pool.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
    /// <summary>
    /// The key is the object's name, so a copy renamed after spawning goes back into a different
    /// queue.
    /// </summary>
    private readonly Dictionary<string, Queue<GameObject>> resting = new Dictionary<string, Queue<GameObject>>();

    public GameObject Spawn(GameObject prefab, Vector3 position)
    {
        return Spawn(prefab, position, prefab.transform.rotation, null);
    }

    public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefab, position, rotation, null);
    }

    public GameObject Spawn(GameObject prefab, Vector3 position, Transform parent)
    {
        return Spawn(prefab, position, prefab.transform.rotation, parent);
    }

    public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject instance = Take(prefab.name);
        if (instance == null)
        {
            instance = Instantiate(prefab);
            // Unity appends "(Clone)" to instantiated names, so renaming keeps the name equal to
            // prefab.name, the key Take and AddObjectToPool use.
            instance.name = prefab.name;
        }
        // A null parent moves the copy to the scene root, out from under the pool.
        instance.transform.SetParent(parent);
        instance.transform.position = position;
        instance.transform.rotation = rotation;
        instance.SetActive(true);
        return instance;
    }

    public void AddObjectToPool(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }
        instance.SetActive(false);
        instance.transform.SetParent(transform);
        Queue<GameObject> queue;
        if (!resting.TryGetValue(instance.name, out queue))
        {
            queue = new Queue<GameObject>();
            resting.Add(instance.name, queue);
        }
        // Returning the same copy twice would otherwise queue it twice and hand it out to two
        // callers.
        if (!queue.Contains(instance))
        {
            queue.Enqueue(instance);
        }
    }

    /// <summary>
    /// Makes the copies a pooled object asks for ahead of use.
    /// </summary>
    public void PushToPoolDictionary(PooledObject pooled)
    {
        for (int i = 0; i < pooled.amount; i++)
        {
            GameObject instance = Instantiate(pooled.prefab);
            instance.name = pooled.prefab.name;
            AddObjectToPool(instance);
        }
    }

    /// <summary>
    /// Destroys every resting copy.
    /// </summary>
    public void ClearPool()
    {
        foreach (Queue<GameObject> queue in resting.Values)
        {
            foreach (GameObject instance in queue)
            {
                if (instance != null)
                {
                    Destroy(instance);
                }
            }
        }
        resting.Clear();
    }

    private GameObject Take(string key)
    {
        Queue<GameObject> queue;
        if (resting.TryGetValue(key, out queue))
        {
            // Copies destroyed while queued compare equal to null and are dropped here.
            while (queue.Count > 0)
            {
                GameObject instance = queue.Dequeue();
                if (instance != null)
                {
                    return instance;
                }
            }
        }
        return null;
    }
}

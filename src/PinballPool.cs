using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Balls kept for reuse. Spawn takes a resting ball made from the same prefab, or makes one, and
/// puts it where the parameters say; Add puts a ball back to rest under the pool.
/// </summary>
public class PinballPool : Singleton<PinballPool>
{
    private readonly Dictionary<string, Queue<GameObject>> resting = new Dictionary<string, Queue<GameObject>>();
    private readonly List<GameObject> spawned = new List<GameObject>();

    protected PinballPool() { }

    /// <summary>
    /// A ball asked for by name alone comes from Resources "Prefabs/Pinballs/" + name. The ball is
    /// handed the parameters (owner, clone, grounded) through PinballGameLogic.Init.
    /// </summary>
    public GameObject Spawn(SpawnPinballParam param)
    {
        if (param.prefab == null)
        {
            param.prefab = Resources.Load<GameObject>("Prefabs/Pinballs/" + param.name);
        }
        string key = param.prefab.name;
        GameObject ball = null;
        Queue<GameObject> queue;
        if (resting.TryGetValue(key, out queue))
        {
            // balls destroyed elsewhere are skipped
            while (queue.Count > 0 && ball == null)
            {
                ball = queue.Dequeue();
            }
        }
        if (ball == null)
        {
            ball = Instantiate(param.prefab);
            ball.name = key;
        }
        ball.transform.SetParent(param.parent);
        ball.transform.position = param.position;
        ball.transform.rotation = Quaternion.Euler(param.rotation);
        ball.SetActive(true);
        PinballGameLogic logic = ball.GetComponent<PinballGameLogic>();
        if (logic != null)
        {
            logic.Init(param);
        }
        spawned.Add(ball);
        return ball;
    }

    public void Add(GameObject ball)
    {
        if (ball == null)
        {
            return;
        }
        spawned.Remove(ball);
        ball.SetActive(false);
        ball.transform.SetParent(transform);
        Queue<GameObject> queue;
        if (!resting.TryGetValue(ball.name, out queue))
        {
            queue = new Queue<GameObject>();
            resting.Add(ball.name, queue);
        }
        if (!queue.Contains(ball))
        {
            queue.Enqueue(ball);
        }
    }

    /// <summary>
    /// Every ball out in the level goes back to rest.
    /// </summary>
    public void CollectAll()
    {
        foreach (GameObject ball in new List<GameObject>(spawned))
        {
            Add(ball);
        }
        spawned.Clear();
    }
}

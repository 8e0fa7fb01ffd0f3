using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floating texts over a character, shown one after another so that they do not overlap.
/// </summary>
public class InfoQueue : MonoBehaviour
{
    public Queue<BattleInfo> queue = new Queue<BattleInfo>();
    // Seconds between two texts of the queue.
    public float interval = 0.3f;
    private float nextTime;

    public void Enqueue(BattleInfo info)
    {
        queue.Enqueue(info);
    }

    /// <summary>
    /// Shows the text now, ahead of the queue.
    /// </summary>
    public void PlayInstantly(BattleInfo info)
    {
        SingleInstance<PinballUtility>.Instance.PopupInWorldCanvas(ObjectPhysicScale.GetGameObjectPhysicTop(gameObject), info.text, info.color, info.size);
        nextTime = Time.time + interval;
    }

    public void Reset()
    {
        queue.Clear();
    }

    void Update()
    {
        if (queue.Count > 0 && Time.time >= nextTime)
        {
            PlayInstantly(queue.Dequeue());
        }
    }
}

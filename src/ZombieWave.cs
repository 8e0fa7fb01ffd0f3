/*
 * Raises static events whenever any wave instance is added or completed, passing that instance to
 * subscribers.
 */
using UnityEngine;
using System;

public class ZombieWave : MonoBehaviour, ILevelID
{
    public int phase { get; set; }
    public static event Action<ZombieWave> OnZombieWaveAdded;
    public static event Action<ZombieWave> OnZombieWaveCompleted;
    public int LevelID { get; set; }

    public void AddWave()
    {
        // Skips raising when nobody has subscribed.
        if (OnZombieWaveAdded != null)
        {
            OnZombieWaveAdded(this);
        }
    }

    public void CompleteWave()
    {
        if (OnZombieWaveCompleted != null)
        {
            OnZombieWaveCompleted(this);
        }
    }


}

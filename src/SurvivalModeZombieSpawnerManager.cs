using System.Linq;
using UnityEngine;

/// <summary>
/// Drives the zombie spawners of a survival stage: each phase every spawner gets more zombies to
/// spawn, and every tierUpEveryPhases phases they come one tier higher (up to 3).
/// </summary>
public class SurvivalModeZombieSpawnerManager : MonoBehaviour
{
    public int baseSpawnNum = 3;
    public int spawnNumIncrementPerPhase = 1;
    public int tierUpEveryPhases = 3;

    ZombieSpawnerLogic[] spawners = new ZombieSpawnerLogic[0];

    /// <summary>
    /// Whether every spawner has spawned all its zombies of the phase.
    /// </summary>
    public bool allSpawningCompleted
    {
        get { return spawners.All(s => s.SpawningCompleted); }
    }

    void Awake()
    {
        spawners = GetComponentsInChildren<ZombieSpawnerLogic>(true);
    }

    public void StartNewPhase(int phase)
    {
        int phaseIndex = Mathf.Max(0, phase - 1);
        foreach (ZombieSpawnerLogic spawner in spawners)
        {
            spawner.maxSpawnNum = baseSpawnNum + phaseIndex * spawnNumIncrementPerPhase;
            spawner.zombieTier = Mathf.Min(3, 1 + phaseIndex / Mathf.Max(1, tierUpEveryPhases));
            spawner.ResetSpawnCount();
            spawner.gameObject.SetActive(true);
            spawner.SetActive(true);
        }
    }
}

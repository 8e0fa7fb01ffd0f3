using UnityEngine;

/// <summary>
/// Something that brings zombies into a stage while active (spawners, tombs).
/// </summary>
public interface IZombieSpawner : IActive
{
    /// <summary>
    /// Told the spawner and each zombie it spawns.
    /// </summary>
    System.Action<IZombieSpawner, GameObject> delegateOnZombieSpawned { get; set; }
    GameObject GetGameObject();
    /// <summary>
    /// The wave its zombies count toward, or null.
    /// </summary>
    ZombieWave GetZombieWave { get; }
}

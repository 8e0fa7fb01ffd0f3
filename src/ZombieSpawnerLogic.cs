using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// While active, spawns one of zombieNames at its position every spawnInterval seconds, up to
/// maxSpawnNum zombies (0 for no limit), each added to the current stage and sent at
/// specifiedTarget, or at the ship without one. Its wave completes after the last zombie.
/// </summary>
public class ZombieSpawnerLogic : MonoBehaviour, IZombieSpawner
{
    public string[] zombieNames = new string[0];
    public float spawnInterval = 5f;
    public int maxSpawnNum;
    public int zombieTier = 1;
    public GameObject specifiedTarget;

    protected bool isActive;
    protected float spawnTimer;
    protected int spawnedNum;
    protected ZombieWave zombieWave;

    public System.Action<IZombieSpawner, GameObject> delegateOnZombieSpawned { get; set; }

    public ZombieWave GetZombieWave { get { return zombieWave; } }

    public bool IsActivated { get { return isActive; } }

    protected virtual void Awake()
    {
        zombieWave = GetComponent<ZombieWave>();
    }

    /// <summary>
    /// Whether a limited spawner has spawned all its zombies.
    /// </summary>
    public bool SpawningCompleted { get { return maxSpawnNum > 0 && spawnedNum >= maxSpawnNum; } }

    /// <summary>
    /// Starts a new count of spawned zombies toward maxSpawnNum.
    /// </summary>
    public void ResetSpawnCount()
    {
        spawnedNum = 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public virtual void SetActive(bool active)
    {
        if (active && !isActive)
            spawnTimer = 0f;
        isActive = active;
    }

    protected virtual void Update()
    {
        if (!isActive || zombieNames.Length == 0 || (maxSpawnNum > 0 && spawnedNum >= maxSpawnNum))
            return;
        spawnTimer -= Time.deltaTime;
        if (spawnTimer > 0f)
            return;
        spawnTimer = spawnInterval;
        SpawnZombie(zombieNames[Random.Range(0, zombieNames.Length)]);
    }

    protected GameObject SpawnZombie(string zombieName)
    {
        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;
        GameObject zombie = Singleton<ZombiePool>.Instance.Spawn(zombieName, transform.position, transform.rotation, stage.transform, 1f, zombieTier);
        if (zombie == null)
            return null;
        spawnedNum++;
        stage.AddZombie(zombie);
        ExecuteEvents.Execute<ILevelID>(zombie, null, (x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId);
        ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));
        GameObject target = specifiedTarget != null ? specifiedTarget : SingleInstance<BattleController>.Instance.ShipStim;
        ExecuteEvents.Execute<IAttackable>(zombie, null, (x, y) => x.SetAttackTarget(target));
        if (delegateOnZombieSpawned != null)
            delegateOnZombieSpawned(this, zombie);
        if (maxSpawnNum > 0 && spawnedNum >= maxSpawnNum && zombieWave != null)
            zombieWave.CompleteWave();
        return zombie;
    }
}

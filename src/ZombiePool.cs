using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One template Zombie per entry of the zombie database (configuration "zombie"), and a pool of
/// inactive zombie objects by name: Spawn reuses one when it can, Add gives one back.
/// </summary>
public class ZombiePool : Singleton<ZombiePool>
{
    public bool initialized = false;
    public List<Zombie> zombies = new List<Zombie>();

    private Dictionary<string, Queue<GameObject>> pooled = new Dictionary<string, Queue<GameObject>>();

    protected ZombiePool() { }

    public void Init()
    {
        ZombieDatabase database = JsonIO.Deserialization<ZombieDatabase>(Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("zombie"));
        zombies = new List<Zombie>();
        if (database == null)
        {
            Debug.LogError("Failed to load zombie database at path: " + ZombieDatabase.path);
            return;
        }
        foreach (ZombieData data in database.pool)
        {
            Zombie zombie = new Zombie(data.name);
            zombie.LoadData(data);
            zombies.Add(zombie);
        }
        initialized = true;
    }

    /// <summary>
    /// The template of a zombie name, or null.
    /// </summary>
    public Zombie GetZombie(string name)
    {
        return zombies.Find(z => z.Name == name);
    }

    /// <summary>
    /// A zombie object placed under parent, holding its own copy of the template at the tier and
    /// element (None keeps its own) with its health scaled by difficulty. Null for an unknown name
    /// or a missing prefab.
    /// </summary>
    public GameObject Spawn(string name, Vector3 position, Quaternion rotation, Transform parent, float difficulty = 1f, int tier = 1, ElementType element = ElementType.None)
    {
        Zombie template = GetZombie(name);
        if (template == null)
        {
            Debug.LogErrorFormat("Failed to spawn zombie {0}: it is not in the zombie database.", name);
            return null;
        }
        GameObject zombieObject = Take(name);
        if (zombieObject == null)
        {
            zombieObject = Create(template);
            if (zombieObject == null)
            {
                return null;
            }
        }
        zombieObject.transform.SetParent(parent);
        zombieObject.transform.position = position;
        zombieObject.transform.rotation = rotation;
        zombieObject.SetActive(true);

        Zombie zombie = template.Clone();
        if (difficulty != 1f)
        {
            CustomAttribute health = zombie.GetAttribute((int)CharacterAttributeName.Health);
            if (health != null)
            {
                health.BaseValue *= difficulty;
            }
        }
        ExecuteEvents.Execute<IAttributeContainerReference<Character>>(zombieObject, null, (x, y) => x.SetClassInstance(zombie));
        ExecuteEvents.Execute<IEvolvable>(zombieObject, null, (x, y) => x.SetTier(tier));
        if (element != ElementType.None)
        {
            ExecuteEvents.Execute<IElemental>(zombieObject, null, (x, y) => x.SetElement(element));
        }
        return zombieObject;
    }

    /// <summary>
    /// Takes back a zombie object: it is hidden and kept under this pool for the next Spawn.
    /// </summary>
    public void Add(GameObject zombieObject)
    {
        AbstractCharacterLogic character = zombieObject.GetComponent<AbstractCharacterLogic>();
        if (character == null)
        {
            Destroy(zombieObject);
            return;
        }
        zombieObject.SetActive(false);
        zombieObject.transform.SetParent(transform);
        Queue<GameObject> queue;
        if (!pooled.TryGetValue(character.CharacterName, out queue))
        {
            queue = new Queue<GameObject>();
            pooled.Add(character.CharacterName, queue);
        }
        queue.Enqueue(zombieObject);
    }

    /// <summary>
    /// Destroys every pooled object.
    /// </summary>
    public void Clear()
    {
        foreach (Queue<GameObject> queue in pooled.Values)
        {
            foreach (GameObject zombieObject in queue)
            {
                if (zombieObject != null)
                {
                    Destroy(zombieObject);
                }
            }
        }
        pooled.Clear();
    }

    public IEnumerator CreateZombieCachesForFirstStage()
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle.TotalStageNum > 0)
        {
            yield return CreateZombieCachesOfStage(battle.Stages[Mathf.Clamp(battle.FirstStageId, 0, battle.TotalStageNum - 1)]);
        }
    }

    /// <summary>
    /// Pools one object of each zombie the launchers of the stage send, one per frame, so their
    /// first spawn needs no loading.
    /// </summary>
    public IEnumerator CreateZombieCachesOfStage(LevelLogic stage)
    {
        if (stage == null)
        {
            yield break;
        }
        foreach (ZombieLauncherLogic launcher in stage.GetComponentsInChildren<ZombieLauncherLogic>(true))
        {
            foreach (ZombieLauncherLogic.ZombieCount count in launcher.zombieNames)
            {
                Queue<GameObject> queue;
                Zombie template = GetZombie(count.zombieName);
                if (template == null || (pooled.TryGetValue(count.zombieName, out queue) && queue.Count > 0))
                {
                    continue;
                }
                GameObject zombieObject = Create(template);
                if (zombieObject != null)
                {
                    Add(zombieObject);
                }
                yield return null;
            }
        }
    }

    GameObject Take(string name)
    {
        Queue<GameObject> queue;
        while (pooled.TryGetValue(name, out queue) && queue.Count > 0)
        {
            GameObject zombieObject = queue.Dequeue();
            if (zombieObject != null)
            {
                return zombieObject;
            }
        }
        return null;
    }

    GameObject Create(Zombie template)
    {
        GameObject prefab = Resources.Load<GameObject>(template.BaseData.prefab);
        if (prefab == null)
        {
            Debug.LogErrorFormat("Failed to load the prefab {0} of zombie {1}.", template.BaseData.prefab, template.Name);
            return null;
        }
        return Instantiate(prefab);
    }
}

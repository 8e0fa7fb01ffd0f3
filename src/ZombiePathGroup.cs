/*
 * Gives each zombie spawned for this group a path to follow, whether it came from a child spawner
 * or from the phase group on the same GameObject. Both handlers pick a random entry of multi_path
 * when it has entries, otherwise they use path, and then copy patrolAlongPath onto the zombie.
 */
using UnityEngine;

public class ZombiePathGroup : MonoBehaviour
{
	IZombieSpawner zombieSpawner;

	public CustomPath path;
	public CustomPath[] multi_path;
	public bool patrolAlongPath;
	
	
	
	void Awake()
	{
		zombieSpawner = GetComponentInChildren<IZombieSpawner>();
		
	}
	
	void OnEnable()
	{
		if (this.zombieSpawner != null)
			this.zombieSpawner.delegateOnZombieSpawned += OnZombieSpawned;

		ZombiePhaseGroup.OnSpawnZombie += ZombiePhaseGroup_OnSpawnZombie;
	}
	
	void OnDisable()
	{
		if (this.zombieSpawner != null)
			this.zombieSpawner.delegateOnZombieSpawned -= OnZombieSpawned;
		
		ZombiePhaseGroup.OnSpawnZombie -= ZombiePhaseGroup_OnSpawnZombie;
	}

	void ZombiePhaseGroup_OnSpawnZombie (ZombiePhaseGroup zombiePhaseGroup, GameObject zombie)
	{
		// Only spawns announced by a phase group on this same GameObject are handled, and nothing
		// is assigned unless path is set, even when multi_path has entries.
		if (zombiePhaseGroup.gameObject == this.gameObject && path != null)
		{
			IPathMovable movable =  zombie.GetComponent<IPathMovable>();
			if (multi_path == null|| multi_path.Length==0)
			{
				movable.SetPath(path);
			}
			else
			{
				// The int overload of Range excludes its upper bound, so a three-entry multi_path
				// yields index 0, 1 or 2.
				int rnd = UnityEngine.Random.Range(0,multi_path.Length);
				movable.SetPath(multi_path[rnd]);
			}

			movable.PatrolAlongPath = patrolAlongPath;
		}
	}
	
	void OnZombieSpawned(IZombieSpawner zombieSpawner, GameObject zombie)
	{
		if (path != null)
		{
			IPathMovable movable = zombie.GetComponent<IPathMovable>();
			if (movable != null)
			{
				if (multi_path == null|| multi_path.Length==0)
				{
					movable.SetPath(path);
				}
				else
				{
					int rnd = UnityEngine.Random.Range(0,multi_path.Length);
					movable.SetPath(multi_path[rnd]);
				}
				movable.PatrolAlongPath = patrolAlongPath;
			}
		}
	}
	
	
	void OnDrawGizmos()
	{
		// In the editor, a line is drawn from each child to the first point of path.
		if (path!=null && path.poinList.Count>0)
		{
			for (int i=0;i<transform.childCount;i++)
				Gizmos.DrawLine(transform.GetChild(i).position, path.poinList[0].position);
		}

	}
}

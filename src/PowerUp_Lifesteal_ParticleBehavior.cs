/*
 * Moves a particle object in two phases after Emit. First it drifts upward for pauseTime plus the
 * given delay. Then it heads toward destination at followSpeed and returns itself to the battle
 * controller's object pool once it is close enough.
 */
using UnityEngine;

public class PowerUp_Lifesteal_ParticleBehavior : MonoBehaviour
{
	public float followSpeed = 15f, floatSpeed = 5f;
	public float minScale = 0.5f;
	public float lifetime;
	public Transform destination;
	public float reachDestinationDistance = 0.5f;

	public float pauseTime;

	private float pauseTimer = 0f;
	private float lifeTimer;
	private ParticleSystem fx;
	private Vector3 distance, dir;

	void Awake()
	{
		fx = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (pauseTimer <= 0)
		{
			// With no destination, the object simply stays where it is after the pause ends.
			if (destination != null)
			{
				distance = destination.position - transform.position;
				dir = distance.normalized;
				transform.Translate(dir * followSpeed * Time.deltaTime);
				// Comparing squared values avoids a square root. With 0.5, the object goes back to
				// the pool once it is closer than 0.5 units.
				if (distance.sqrMagnitude < reachDestinationDistance * reachDestinationDistance)
				{
					SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
				}
			}
		}
		else
		{
			pauseTimer -= Time.deltaTime;
			transform.Translate(Vector3.up * floatSpeed * Time.deltaTime);
		}
	}

	public void Emit(int num, float delay)
	{
		if (fx != null)
		{
			fx.Emit(num);
			// The delay extends the upward drift, so emissions started together can head for the
			// destination at staggered times.
			pauseTimer = pauseTime + delay;
			lifeTimer = lifetime;
		}
	}
}

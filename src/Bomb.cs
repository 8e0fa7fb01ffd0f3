/*
 * Throws back every collider on the chosen layers that has a rigidbody within range, putting each
 * into a long faint first. This happens either when Explode is called or once, after
 * autoExplodeTime, when autoExplode is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Bomb : MonoBehaviour
{
	public LayerMask layer;
	public float range = 5f;
	public float damage = 100f;
	public float force = 300;
	public float upModifier = 2f;
	public bool autoExplode;
	public float autoExplodeTime = 3f;

	private float autoExplodeTimer;

	private Collider[] collidersInRange;

	void Start()
	{
		collidersInRange = new Collider[20];
		if (autoExplode)
		{
			autoExplodeTimer = autoExplodeTime;
		}
	}

	void Update()
	{
		if (autoExplode)
		{
			if (autoExplodeTimer > 0f)
			{
				autoExplodeTimer -= Time.deltaTime;
			}
			else
			{
				autoExplodeTimer = 0f;
				// Clearing the flag makes the timed explosion fire only once.
				autoExplode = false;
				Explode ();
			}
		}
	}

	public void Explode ()
	{
		// At most twenty colliders are handled per explosion.
		int count = Physics.OverlapSphereNonAlloc (transform.position, range, collidersInRange, layer);
		for(int i = 0; i < count; i++)
		{
			Collider col = collidersInRange[i];
			Rigidbody rb = col.attachedRigidbody;
			if(rb != null)
			{
				ExecuteEvents.Execute <CharacterPhysics> (col.gameObject, null, (x,y) => x.FreeRigidboy ());
				ExecuteEvents.Execute <IFaintable> (col.gameObject, null, (x,y) => x.EnterFaint (9999f));
				// Acceleration mode ignores mass, so every body gets the same push.
				rb.AddExplosionForce(force, transform.position, range, upModifier, ForceMode.Acceleration);
			}
		}
	}
}

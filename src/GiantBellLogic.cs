/*
 * Temporary bell prop that lands on zombies. While it falls, anything entering its trigger is
 * knocked down and takes falling damage, and objects within the inner radius are remembered.
 * Touching ground ends the landing damage and freezes the body, and each ball hit then damages the
 * remembered objects. The bell destroys itself after a research-based lifetime plus two seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class GiantBellLogic : NormalBounceLogic {
    
	float lifetime;
	public float maxLifetime;

    public SphereCollider AOETrigger;
    public SphereCollider insideTrigger;

    [Header("Damage")]
    public CalculatedDamageData fallingDamage;
    public CalculatedDamageData onBallHitDamage;

    public float knockdownDuration;
    public bool knockdownZombies = true;
    public bool dealLandingDamage = true;

    List<GameObject> zombiesInside = new List<GameObject>();

    void OnEnable()
    {
        zombiesInside.Clear();
        // For example, a research value of 3 gives a lifetime of 5 seconds.
        maxLifetime = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_bell, upgradeType.bell_giantbell) + 2f;
        StartCoroutine(lifetimeCoroutine());
    }

	void OnTriggerEnter(Collider other)
	{
        if (dealLandingDamage)
        {
            float dist = (other.transform.position - transform.position).magnitude;
            if (knockdownZombies)
            {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x,y) => x.FallDown(knockdownDuration));
            }
            if (dealLandingDamage)
            {
                ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x,y) => x.OnApplyDamage(fallingDamage));
            }
            // Only objects whose centre is within the inner trigger's radius are stored for
            // ball-hit damage.
            if (dist <= insideTrigger.radius)
            {
                zombiesInside.Add(other.gameObject);
            }
        }
        
	}

    void OnCollisionEnter(Collision col)
    {
        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.groundLayer))
        {
            // After ground contact, OnTriggerEnter does nothing more, so the remembered list stops
            // growing.
            dealLandingDamage = false;
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY
                                       | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX
                                       | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        }
    }

	IEnumerator lifetimeCoroutine()
	{
		
		lifetime = maxLifetime;

		// Counts down by each frame's delta time, then destroys the bell.
		while (lifetime > 0) {
			lifetime -= Time.deltaTime;
			yield return null;
		}

        Destroy(gameObject);
	}

	public override void OnBallHit(Collider ball,Vector3 position)
	{
        base.OnBallHit(ball, position);
		for (int i = 0; i< zombiesInside.Count; i++){
			// Objects destroyed since entering compare equal to null and are skipped.
			if (zombiesInside[i] != null){
                ExecuteEvents.Execute<IOnAppyDamage>(zombiesInside[i], null, (x, y) => x.OnApplyDamage(onBallHitDamage));
            }
		}
	}

}

/*
 * Drives a thorn that rises out of the ground, waits, sinks back and then destroys itself. One of
 * the two direction setters first drops the thorn by depth, adds a random horizontal offset and
 * aims it, so the thrust carries it up along that aim. FixedUpdate runs a single countdown timer
 * that sets each phase. The trigger callbacks damage targets on attackableLayer and, when
 * canImpale is set, faint them until the thorn retracts or they leave the trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class ThornThrust : MonoBehaviour {


	public float thrustDistance;
	public float thrustTime;
	public float returnTime;
	public float stayTime;
	public bool canImpale;
	public float impaleTime;
	public float positionVariance;
	public float depth;
	public float damage;
	public LayerMask attackableLayer;
	public GameObject hitEffect;
	public BattleEffect.BasicParam testAtt;

	/// <summary>
	/// Starts at thrustTime and only falls. Above 0 means thrusting, 0 to -stayTime means holding,
	/// and below -stayTime means retracting.
	/// </summary>
	private float timer;

	// Use this for initialization
	void Start () {
		timer = thrustTime;
	}

	public void setRandomThrustDirection()
    {
        // The look point sits within positionVariance horizontally and up to depth/4 below the
        // start, while the body drops a full depth. The thorn therefore always faces upward and
        // slightly outward.
        Vector3 locationForward = transform.position + new Vector3((Random.Range(-positionVariance, positionVariance)), (Random.Range(-depth / 4, 0)), (Random.Range(-positionVariance, positionVariance)));
        transform.position = transform.position + new Vector3((Random.Range(-positionVariance, positionVariance)), (-depth), (Random.Range(-positionVariance, positionVariance)));
        transform.LookAt(locationForward);
    }

	public void setFixedDirection(Vector3 location)
	{
		transform.position = transform.position + new Vector3((Random.Range(-positionVariance, positionVariance)), (-depth), (Random.Range(-positionVariance, positionVariance)));
        // Only the aim is jittered in x and z. The y of location is kept, so the thorn points
        // toward that height.
        transform.LookAt(location + new Vector3((Random.Range(-positionVariance, positionVariance)), 0, (Random.Range(-positionVariance, positionVariance))));
	}

	/// <summary>
	/// Example with thrustTime 0.2, stayTime 1 and returnTime 0.5: it rises for 0.2 s, holds until
	/// 1.2 s, sinks until 1.7 s and is then destroyed. Speeds are distance over phase time, so it
	/// returns to about its sunken start.
	/// </summary>
	void FixedUpdate () {
		if (timer > 0)
		{
			transform.position = transform.position + transform.forward * (thrustDistance / thrustTime) * Time.deltaTime;
		}
		else
		{
			if (timer <= -stayTime)
			{
				transform.position = transform.position - transform.forward * (thrustDistance / returnTime) * Time.deltaTime;
			}
			
			if (timer <= -returnTime - stayTime)
			{
				// This is checked after the retract step of the same tick, so the last step still
				// moves before removal.
				Destroy(gameObject);
			}
		}
		timer -= Time.deltaTime;
	}

	void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(1 << other.gameObject.layer, attackableLayer.value)) {
            Instantiate(hitEffect, other.transform.position, transform.rotation);
            // Damage is credited to the current player's hero and computed from the flat damage
            // field. The same value is sent to every attackable collider that enters.
            CalculatedDamageData calculatedDamageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null, damage, gameObject, DamageCalculator.Param.None);
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => { x.OnApplyDamage(calculatedDamageData); });

            if (canImpale) {
                // EnterFaint and the frozen faint animation are sent only on entry. The release
                // comes from OnTriggerStay or OnTriggerExit.
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => { x.EnterFaint(impaleTime); });
                ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => { x.OnAnimFaint(FaintAnimWay.frozen); });
            }
        }
    }

    /// <summary>
    /// OnTriggerStay releases an impaled target once the thorn starts returning.
    /// </summary>
    /// <param name="other">The collider staying inside the trigger.</param>
    void OnTriggerStay(Collider other)
    {
        // This fires on every physics step while overlapping once retraction begins, so ExitFaint
        // and OnAnimUnfaint are sent repeatedly, not once.
        if (timer <= -stayTime && CustomMethods.HasLayer(1 << other.gameObject.layer, attackableLayer.value)) {
            if (canImpale) {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => { x.ExitFaint(); });
                ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => { x.OnAnimUnfaint(); });
            }
        }
    }

	/// <summary>
    /// OnTriggerExit releases an impaled target that leaves the trigger.
    /// </summary>
    /// <param name="other">The collider leaving the trigger.</param>
    void OnTriggerExit(Collider other)
    {
        if (CustomMethods.HasLayer(1 << other.gameObject.layer, attackableLayer.value)) {
            if (canImpale) {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => { x.ExitFaint(); });
                ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => { x.OnAnimUnfaint(); });
            }
        }
    }

}

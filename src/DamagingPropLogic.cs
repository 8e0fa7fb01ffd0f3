/*
 * Runs an area-damage prop. When the ball hits it after a cooldown, or when it dies if it is set
 * up that way, it fires a burst of ticks. Each tick scans a sphere around the prop and pushes,
 * knocks down, applies an elemental effect to and damages what it finds. OnBallHit checks the
 * cooldown and hands off to OnTriggered, which stamps lastTriggerTime and calls beginDamage; the
 * death path starts the same ticking from OnDeath instead. Both set counter to the number of ticks
 * and schedule tick with InvokeRepeating, and tick cancels itself once counter runs out. Update
 * keeps the ready effect playing whenever the cooldown has passed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagingPropLogic : MonoBehaviour, IBallHit, IElemental, IDeath
{
    public ParticleSystem fx_ready;
    public ParticleSystem fx_effect;

    [Header("Effects")]
    public BattleEffectName additionalEffect;
	public ElementType elementType;
    public BattleEffect.BasicParam effectParam;
	public CalculatedDamageData  defaultDamageData;
	public LayerMask damagableLayer;
	public float triggerRate=0.3f;
	/// <summary>
	/// Cooldown in seconds between ball-triggered bursts; OnBallHit ignores hits that come sooner
	/// than this after lastTriggerTime.
	/// </summary>
	public float minTriggerInterval = 2;
	[HideInInspector]
	public float lastTriggerTime=1;
	public float radius;
	[HideInInspector]
	public float counter=0;
	public float ticksPerSecond = 1;
	public float duration = 5;
    /// <summary>
    /// Reused buffer for OverlapSphereNonAlloc; it is sized to 50 in Start, so at most 50 colliders
    /// are handled per tick.
    /// </summary>
    private Collider[] colliderInRange;

    [Header("Special Effects")]
    public bool appliesForce;
    public bool appliesExplosionForce;
    public bool FXActivatesOnDeathOnly;
    public LayerMask normalZombieLayer;
    public LayerMask flyingZombieLayer;
    public bool knocksZombieDown;
	public float forceStrength = 5000;
	public float upwardsExplosionForceMultiplier = 2;
	public float knockdownDuration;

    [Header("Screen Shake")]
    public bool appliesShake;
    public float shakeDuration;

	[Header("Other")]
	public bool debugShowGizmos = true;

    private int defaultDamage;

    private void Start()
    {
        defaultDamageData.source = this.gameObject;
        defaultDamage = defaultDamageData.damage;
		colliderInRange = new Collider[50];
		// Plays the ready effect at once if the cooldown has already passed at start.
		UpdateFire();

		// In battle, pre-fills the effect pool with 15 instances of the status effect that matches
		// this prop's element.
		if (GlobalGameController.currentScene.Equals("BattleScene")) {
			if(elementType == ElementType.Fire)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList (BattleEffectName.burn, 15);
			}

			if(elementType == ElementType.Water)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList (BattleEffectName.frozen, 15);
			}

			if(elementType == ElementType.Electricity)
			{
				Singleton<BattleEffectPool>.Instance.AddPooledList (BattleEffectName.shock, 15);
			} 
		} 
    }

	void Update()
	{
        if(lastTriggerTime <= 0)
        {
            return;
        }

        UpdateFire();
	}

	void UpdateFire()
	{
        // Example: with minTriggerInterval 2 and a trigger at 10 s, the ready effect starts again
        // after 12 s.
        if (Time.time - lastTriggerTime > minTriggerInterval)
        {
			if(fx_ready != null && !fx_ready.isPlaying)
			{
				fx_ready.Play ();
				
			}

		}

	}

    /// <summary>
    /// if the totem is destroyed just play the boom effect,
    /// </summary>
    /// <param name="deadWay"></param>
    /// <param name="random"></param>
    void IDeath.OnDeath(int deadWay = 0, bool random = true) {
		// Only props flagged to fire on death run here; other props fire from ball hits through
		// beginDamage.
		if (!FXActivatesOnDeathOnly) {return;}

		if(fx_effect != null) { 
			fx_effect.gameObject.SetActive(true);
			// Detaching the effect from the prop lets it keep playing after the prop's object goes
			// away.
			fx_effect.gameObject.transform.SetParent (null);
		}
		counter = duration * ticksPerSecond;
		if (ticksPerSecond <= 0) {
				ticksPerSecond = 1;
		}
	
		// Ticks start at once and repeat every 1/ticksPerSecond seconds; for example, duration 5
		// at 1 tick per second gives 5 ticks, at 0 to 4 seconds.
		InvokeRepeating ("tick", 0, 1 / ticksPerSecond);

		if (appliesShake) {
			PinballUtility.Instance.CameraShake(shakeDuration);
		}
    }

    void IDeath.OnDisappear() {

    }

    public void beginDamage()
    {
        // Death-only props never fire from a trigger.
        if (FXActivatesOnDeathOnly) { return; }
        if (fx_effect != null) {
            // Clearing first restarts the effect from the beginning even if an earlier burst is
            // still playing.
            fx_effect.Clear();
            fx_effect.Play();
        }
        if (fx_ready != null) {
            // Stopping the ready effect marks the start of the cooldown; UpdateFire plays it again
            // once minTriggerInterval has passed.
            fx_ready.Stop();
        }
        counter = duration * ticksPerSecond;
        if (ticksPerSecond <= 0) {
            ticksPerSecond = 1;
        }
        if (appliesShake) {
            PinballUtility.Instance.CameraShake(shakeDuration);
        }
        InvokeRepeating("tick", 0, 1 / ticksPerSecond);
    }

    void tick()
    {
        // Only the first numberOfCollidersFound entries of the shared buffer are valid for this
        // tick.
        int numberOfCollidersFound = Physics.OverlapSphereNonAlloc(this.transform.position, radius, colliderInRange, damagableLayer);
        for (int i = 0; i < numberOfCollidersFound; i++)
        {
            var c = colliderInRange[i];
            // One collider can match several of the branches below, so in a single tick an enemy
            // may be pushed, knocked down, given an effect and damaged.
            if (c.gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                if (appliesForce)
                {
					Vector3 direction = c.transform.position - this.transform.position;
					direction.Normalize ();
					Rigidbody rb = c.GetComponent<Rigidbody> ();
					if (rb != null) {
						// Zombie props are left out of the explosion path and get only the
						// straight impulse away from the prop.
						if (appliesExplosionForce && c.GetComponent<ZombiePropLogic>() == null) {
							// If this tick's damage is enough to finish the target, it is blown
							// into the air with no landing callback; otherwise OnFallOnGround is
							// passed in for when it lands.
							if (c.GetComponent<IHealth>().CurrentHP <= defaultDamageData.damage) {
								ExecuteEvents.Execute<IFaintable> (c.gameObject, null, (x, y) => x.BlowIntoAir (knockdownDuration, true, null));
								rb.AddExplosionForce (forceStrength, transform.position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse);
							} else {
								ExecuteEvents.Execute<IFaintable> (c.gameObject, null, (x, y) => x.BlowIntoAir (knockdownDuration, true, OnFallOnGround));
								rb.AddExplosionForce (forceStrength, transform.position, radius, upwardsExplosionForceMultiplier, ForceMode.Impulse);
							}
						} else {
							// Impulse along the normalized direction from the prop to the target,
							// so its strength does not depend on distance.
							rb.AddForce (direction * forceStrength, ForceMode.Impulse);
						}
					}               
                }
                if (knocksZombieDown)
                {
					ExecuteEvents.Execute<IFaintable>(c.gameObject, null, (x, y) => x.FallDown (knockdownDuration));
                }
            }
            //affect prop
            if (c.gameObject.HasLayer(damagableLayer))
            {
				if (ExecuteEvents.CanHandleEvent<IEffectable>(c.gameObject))
				{
					if(additionalEffect != BattleEffectName.None)
					{
						// A fresh pooled effect is taken for each target, so targets never share
						// one instance.
						var effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect);
						if(effect != null)
						{
							effect.param = effectParam;
							ExecuteEvents.Execute<IEffectable>(c.gameObject, null, (x, y) => x.Add(effect));
						}
					}
				}
            }

            if (ExecuteEvents.CanHandleEvent<IGroundSurface>(c.gameObject))
            {
                // Ground surfaces in range are told about the blast, with this prop as the source.
                ExecuteEvents.Execute<IGroundSurface>(c.gameObject, null, (x, y) => x.OnAffectedByExplosion(this.gameObject));
            }
            if (c.gameObject.CompareTag(GlobalSettings.tag_zombie))
            {
                Character defender = null;

                // apply damage
                IAttributeContainerReference<Character> target = c.GetComponent<IAttributeContainerReference<Character>>();
                if (target != null)
                {
                    defender = target.GetClassInstance();
                }
                // Zombies take damage worked out from the prop's element, its base damage and the
                // defender's attributes; defender stays null when the target has no attribute
                // reference.
                ExecuteEvents.Execute<IOnAppyDamage>(c.gameObject, null, (x, y) => x.OnApplyDamage(DamageCalculator.PropCalculate(elementType, defaultDamage, defender, defaultDamageData.source), true));
            }
            if (c.gameObject.CompareTag(GlobalSettings.tag_prop))
            {
                // apply prop
                ExecuteEvents.Execute<IOnAppyDamage>(c.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData, true));

            }
        }
        counter -= 1;
        if (counter <= 0)
        {
            CancelInvoke("tick");
        }

    }

	public void OnTriggered()
	{
		lastTriggerTime = Time.time;
		beginDamage ();
	}

    private int layerFromLayerMask(LayerMask theMask)
    {
        int bitmask = theMask.value;
        int result = 0;
        while (bitmask > 0)
        {
            bitmask = bitmask >> 1;
            result++;
        }
        return result - 1;
    }

	void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics){
	}

	public void OnBallHit (Collider ball, Vector3 position)
	{
		// Hits inside the cooldown are ignored; the first hit after it starts a burst.
		if (Time.time - lastTriggerTime < minTriggerInterval) { return; }
		OnTriggered ();
	}

	public ElementType GetElement ()
	{
		return elementType;
	}

	public void SetElement (ElementType element)
	{
		elementType = element;
	}

	void OnDrawGizmos()
	{
		// Draws the damage radius in the editor only, not while playing.
		if (debugShowGizmos && !Application.isPlaying)
		{
			Gizmos.color = new Color (1, 0, 0, 0.25f);
			Gizmos.DrawSphere(transform.position, radius);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, radius);
		}
	}
}

/*
 * Controls a cloud object built from four child variants, of which OnEnable shows only the one
 * matching startingCloudType. The changeCloudInto methods cut every active variant to three
 * seconds, then switch on and restart one variant. Child clouds report through
 * currentCloudLifetimeExpired, which raises onCloudExpired and destroys the whole object once at
 * most one active child remains. playExplosion starts a repeating tick that damages colliders in
 * radius and can also push them, knock them down and give them an effect. Damage includes a
 * research bonus set up in Awake and OnEnable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloudHandlerLogic : MonoBehaviour
{

	public ParticleSystem explosionFX;

	public cloudType startingCloudType = cloudType.normal;

	public GameObject normalCloud;
	public GameObject blindCloud;
	public GameObject poisonCloud;
	public GameObject staticCloud;

	[Header("Explosion Data")]
	public BattleEffectName additionalEffect;
	public BattleEffect.BasicParam effectParam;
	public CalculatedDamageData defaultDamageData;
	public LayerMask damagableLayer;
	public float radius;
	public float ticksPerSecond = 1f;
	public float duration = 5f;
	private float counter = 0f;

	[Header("Special Effects")]
	public bool appliesForce = false;
	private Collider[] colliderInRange = new Collider[50];
	public float forceStrength = 5000f;
	public bool knocksZombieDown = false;
	public float knockdownDuration;

	[Header("Screen Shake")]
	public bool appliesShake = false;
	public float shakeDuration = 0.0f;

	private float bonusDamagePercent = 0f;
	private CalculatedDamageData bonusDamageData = new CalculatedDamageData();

	public void Awake()
	{
		if (Singleton<ResearchPool>.Instance != null && Singleton<ResearchPool>.Instance.getData(researchType.prop_poisoncloud).isAvailable)
		{
			// The research value is doubled into a percent: 10 becomes 20.
			bonusDamagePercent = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_durationdamage) * 2f;
		}
	}

	public void OnEnable()
	{
		normalCloud.SetActive(false);
		blindCloud.SetActive(false);
		poisonCloud.SetActive(false);
		staticCloud.SetActive(false);

		if (startingCloudType == cloudType.normal)
			normalCloud.SetActive(true);
		if (startingCloudType == cloudType.blind)
			blindCloud.SetActive(true);
		if (startingCloudType == cloudType.poison)
			poisonCloud.SetActive(true);
		if (startingCloudType == cloudType.shock)
			staticCloud.SetActive(true);

		defaultDamageData.source = gameObject;

		// With base damage 50 and a bonus of 20 percent this gives 10. The int cast truncates, so
		// 12.5 becomes 12.
		bonusDamageData.damage = (int)(defaultDamageData.damage * (bonusDamagePercent / 100f));
		bonusDamageData.elementEffect = defaultDamageData.elementEffect;
		bonusDamageData.source = defaultDamageData.source;

		// Flattens the cloud onto the ground plane.
		transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
	}

	public delegate void OnCloudExpires(GameObject cloud);
	public static event OnCloudExpires onCloudExpired;
	public void currentCloudLifetimeExpired()
	{
		var cloudLogics = GetComponentsInChildren<CloudLogic>();
		// This local is separate from the tick counter field.
		int counter = 0;
		foreach (var cloudLogic in cloudLogics)
		{
			if (cloudLogic.gameObject.activeSelf)
			{
				counter++;
			}
		}

		// A count of one or less means the reporting child is the last active one.
		if (counter <= 1)
		{
			if (onCloudExpired != null)
			{
				onCloudExpired(gameObject);
			} 
			Destroy (gameObject);

		}
	}

	public void disableAllClouds()
	{
		var cloudLogics = GetComponentsInChildren<CloudLogic>();
		foreach (var cloudLogic in cloudLogics)
		{
			// The children stay active; only their lifetime and deathTime are set to 3. Children
			// on inactive objects are not returned, so they are left untouched.
			cloudLogic.lifetime = 3f;
			cloudLogic.deathTime = 3f;
		}

	}

	public void setLifetime(float lifetime)
	{
		// Each of the four children must carry its matching CloudLogic component.
		normalCloud.GetComponent<CloudLogic_Normal>().lifetime = lifetime;
		blindCloud.GetComponent<CloudLogic_Blind>().lifetime = lifetime;
		poisonCloud.GetComponent<CloudLogic_Poison>().lifetime = lifetime;
		staticCloud.GetComponent<CloudLogic_Static>().lifetime = lifetime;
	}

	public void changeCloudIntoNormal()
	{
		disableAllClouds();
		// The chosen variant is reset after the 3-second values are written, so the reset is what
		// it ends up with.
		normalCloud.SetActive(true);
		normalCloud.GetComponent<CloudLogic_Normal>().resetLifetime();
	}
	public void changeCloudIntoBlind()
	{
		disableAllClouds();
		blindCloud.SetActive(true);
		blindCloud.GetComponent<CloudLogic_Blind>().resetLifetime();
	}
	public void changeCloudIntoPoison()
	{
		disableAllClouds();
		poisonCloud.SetActive(true);
		poisonCloud.GetComponent<CloudLogic_Poison>().resetLifetime();
	}
	public void changeCloudIntoStatic()
	{
		disableAllClouds();
		staticCloud.SetActive(true);
		staticCloud.GetComponent<CloudLogic_Static>().resetLifetime();
	}

	public void playExplosion()
	{
		if (explosionFX != null)
		{
			explosionFX.Clear();
			explosionFX.Play();
		}

		// Duration 5 at 2 ticks per second gives 10 ticks, one every 0.5 seconds.
		counter = duration * ticksPerSecond;

		// The guard runs after the counter is set. With ticksPerSecond 0, the counter is 0, the
		// interval becomes 1, and a single tick runs at 0.25 seconds and cancels the repeat.
		if (ticksPerSecond <= 0f)
		{
			ticksPerSecond = 1f;
		}
		InvokeRepeating("tick", 0.25f, (1 / ticksPerSecond));

		if (appliesShake == true)
			SingleInstance<PinballUtility>.Instance.CameraShake(shakeDuration, 0.5f, 30f);
	}

	void tick()
	{
		// At most fifty colliders are affected per tick.
		int count = Physics.OverlapSphereNonAlloc (transform.position, radius, colliderInRange, damagableLayer);
		for (int i = 0; i < count; i++)
		{
			Collider col = colliderInRange [i];
			if (appliesForce == true)
			{
				Vector3 dir = col.transform.position - transform.position;
				dir.Normalize();
				// The impulse points away from the cloud centre. The collider's object must have a
				// Rigidbody for this call to work.
				col.GetComponent<Rigidbody> ().AddForce (dir * forceStrength, ForceMode.Impulse);
			}

			if (knocksZombieDown == true)
			{
				ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => x.FallDown(knockdownDuration, true, true));
			}
			if (ExecuteEvents.CanHandleEvent<IEffectable> (col.gameObject))
			{
				if (additionalEffect != BattleEffectName.none)
				{
					// The effect's source is the current player's hero, not the cloud.
					BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get (additionalEffect, effectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
					if (effect != null)
					{
						ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x,y) => x.Add (effect, false));
					}
				}
			}
			CalculatedDamageData tempDamageData = defaultDamageData;
			// Damage sent is the base damage plus the research bonus.
			tempDamageData.damage = defaultDamageData.damage + bonusDamageData.damage;
			ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x,y) => x.OnApplyDamage (tempDamageData, true));
		}

		counter--;
		if (counter <= 0)
		{
			CancelInvoke("tick");
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		var boxColliders = GetComponentsInChildren<BoxCollider>();
		foreach(var boxCollider in boxColliders)
		{
			// Draws each child box from its centre and size only, ignoring rotation and scale.
			Gizmos.DrawWireCube(boxCollider.transform.position + boxCollider.center, boxCollider.size);
		}
	}


	public enum cloudType
	{
		/// <summary>
		/// shock selects the staticCloud child.
		/// </summary>
		normal,blind,poison,shock
	}
}

/*
 * A black hole area effect that pulls in, holds and damages zombies and pinballs, then releases
 * them. setTimer schedules the object's destroy time, the near-death and explosion sounds, and
 * optional lingering push ticks; beginEffect starts a repeating tick that runs for counter ticks.
 * Each tick gathers colliders around blackholeCenter and passes each to suckObject, which picks a
 * coroutine by component type. It also deals pooled damage to zombies while at least one ball is
 * held. The per-type lists mark objects that already have a long-running coroutine, so later ticks
 * only shrink or finish them. Every such coroutine polls counter and restores its object once
 * counter reaches zero.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BlackholeLogic : MonoBehaviour
{
	/// <summary>
	/// Raised with the black hole itself as the argument.
	/// </summary>
	public delegate void BlackHoleEvent(BlackholeLogic blackHole);

	/// <summary>
	/// Set in Awake and cleared in both OnDisable and OnDestroy.
	/// </summary>
	public static bool blackholeExists = false;
	[Header("Damage")]
	public LayerMask damagableLayer;
	[Range(0, 2)]
	public float damageMultiplierForPlayerAttack = 1;
	[Range(0, 2)]
	public float damageMultiplierForPlayerMagic = 0.15f;
	[Range(0, 1)]
	public float particleSystemRadiusMultiplier = 0.5f;

	/// <summary>
	/// Accumulates across ticks; whatever is left below one damage point carries into the next
	/// tick.
	/// </summary>
	private float damageToDeal;
	private float damageRadius;
	private float scaleRadius;

	/// <summary>
	/// Radius of every overlap query, and the distance scale for the pull force in suckObject.
	/// </summary>
	public float effectRadius = 5;
	[HideInInspector]
	public float counter = 0.0f;
	public float ticksPerSecond = 1;
	public float duration = 10;

	[Header("Effects")]
	public float forceStrength = 5000;

	/// <summary>
	/// Seconds, varied by plus or minus 10 percent, that a newly caught zombie keeps its
	/// near-immovable mass.
	/// </summary>
	public float infiniteMassTime = 1f;

	public float suckBallSpeed = 1;

	/// <summary>
	/// Fixed buffer of 150 entries, so each overlap query reports at most 150 colliders.
	/// </summary>
	Collider[] colliderInRange;
	List<GameObject> zombiesInHoleList = new List<GameObject>();
	List<GameObject> ballsInHoleList = new List<GameObject>();
	List<GameObject> objectsAnimatingList = new List<GameObject>();
	List<GameObject> ammoInHoleList = new List<GameObject>();



	[Range(0, 1)]
	public float scaleMultiplierPerSuck = 0.95f;
	[Range(0, 1)]
	public float minimumScale = 0.5f;
	public float returnToNormalScaleTime = 5;

	[HideInInspector]
	public float minimizeDuration = 10;
	[HideInInspector]
	public float minimizeDegree = 2;

	Hero cacheHero;

	public bool appliesShake = true;

	public Transform blackholeCenter;

	public ParticleSystem coreAnim;

	[HideInInspector]
	public bool minimizeZombiesOnComplete;

	[HideInInspector]
	public bool lingeringGravity = false;
	[HideInInspector]
	public float lingeringGravityTime = 10f;

	[Header("Wormhold talent")]
	public GameObject[] swappableObjects;
	/// <summary>
	/// Probability from 0 to 1 that a released zombie is replaced by a random entry of
	/// swappableObjects.
	/// </summary>
	[HideInInspector]
	public float swapZombieRatio = 0;

	[Header("SFX")]
	public AudioSource m_Audio;
	public AudioSource as_audio1;
	public AudioSource as_audio2;
	public AudioSource as_audio3;
	public AudioClip sfx_nearDeathClip;
	public AudioClip sfx_explosion;
	public AudioClip sfx_loop1;
	public AudioClip sfx_loop2;
	public AudioClip[] hit_sfx;
	public AudioClip[] zombie_sfx;

	/// <summary>
	/// Sets ball density to 500 while a ball is held, and is removed again on release.
	/// </summary>
	private AttributeModifier ballDensityModifier;

	public BlackHoleEvent OnBlackHoleBeforeExplosion;

	void Awake()
	{
		ballDensityModifier = new AttributeModifier(500, AttributeModifierAlgorithmType.Equal);
		blackholeExists = true;
	}

	void OnDisable()
	{
		blackholeExists = false;
	}

	// Use this for initialization
	void Start()
	{
		colliderInRange = new Collider[150];

		// For example, startSize 4 with multiplier 0.5 gives damageRadius 2 and scaleRadius 2.5.
		damageRadius = blackholeCenter.GetComponent<ParticleSystem>().startSize * particleSystemRadiusMultiplier;
		scaleRadius = damageRadius * 1.25f;

		AudioManager.PlayAudio(as_audio1, sfx_loop1, true);
		AudioManager.PlayAudio(as_audio2, sfx_loop2, true);

	}

	public void setTimer()
	{

		if (lingeringGravity)
		{
			// Lifetime covers the effect, the scale-return phase and the lingering phase, e.g. 10
			// + 5 + 10 = 25 seconds.
			this.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(duration + returnToNormalScaleTime + lingeringGravityTime);

			// Clamped before use because the repeat interval is 1 / ticksPerSecond.
			if(ticksPerSecond <= 0){
				ticksPerSecond = 1;
			}
			InvokeRepeating("lingeringTick", duration, (1 / ticksPerSecond));
		}
		else{
			this.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(duration + returnToNormalScaleTime);
		}

		Invoke("sfx_Explosion", duration);
		// Near-death warning fires at 80 percent of duration, e.g. 8 seconds into a 10 second
		// hole.
		Invoke("sfx_NearDeath", duration * 0.8f);

	}

	public void sfx_Explosion()
	{
		AudioManager.PlayAudio(m_Audio, sfx_explosion, false);
		// With lingering gravity, as_audio1 keeps looping past the explosion while the push ticks
		// run.
		if (lingeringGravity)
		{
			AudioManager.Stop(as_audio2);
			AudioManager.Stop(as_audio3);

		}
		else {
			AudioManager.Stop(as_audio1);
			AudioManager.Stop(as_audio2);
			AudioManager.Stop(as_audio3);
		}
	}

	public void sfx_NearDeath()
	{
		AudioManager.PlayAudio(m_Audio, sfx_nearDeathClip, false);

		if (OnBlackHoleBeforeExplosion != null)
		{
			OnBlackHoleBeforeExplosion(this);
		}
	}

	public void beginEffect()
	{

		// Counter is the total tick count, e.g. duration 10 at 2 ticks per second gives 20 ticks;
		// tick decrements it and cancels itself at zero.
		counter = duration * ticksPerSecond;

		if (ticksPerSecond <= 0)
		{
			ticksPerSecond = 1;
		}

		if (appliesShake)
		{
			Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(duration);
		}

		// Zero delay, so the first tick runs right away.
		InvokeRepeating("tick", 0, (1 / ticksPerSecond));
	}

    /// <summary>
    /// Repeats from the end of duration at 1 / ticksPerSecond, measuring from transform.position
    /// rather than blackholeCenter. Bosses and faintables that cannot take physical effects only
    /// play a hit animation. Every other zombie with a rigidbody gets an outward impulse of five
    /// times forceStrength.
    /// </summary>
    private void lingeringTick()
    {
        int count = Physics.OverlapSphereNonAlloc(transform.position, effectRadius, colliderInRange, damagableLayer);

        GameObject otherObj;
        ZombieLogic zLogic;
        Rigidbody rb;
        Vector3 directionAffected;
        IFaintable faintableObj;

        for (int i = 0; i < count; i++)
        {
            otherObj = colliderInRange[i].gameObject;
            zLogic = colliderInRange[i].GetComponent<ZombieLogic>();
            faintableObj = colliderInRange[i].GetComponent<IFaintable>();

            if (zLogic != null)
            {
                if (zLogic.isBoss || (faintableObj != null && !faintableObj.CanAffectPhysicalEffect))
                {
                    ExecuteEvents.Execute<CharacterAnim>(otherObj, null, (x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
                }
                else
                {
                    rb = colliderInRange[i].GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        directionAffected = (colliderInRange[i].transform.position - this.transform.position);
                        directionAffected = directionAffected.normalized;
                        rb.AddForce(directionAffected * forceStrength * 5, ForceMode.Impulse);
                    }
                }
            }
        }
    }

    void tick()
	{
		// Every collider found is handled by suckObject and also becomes a damage candidate for
		// this tick.
		int count = Physics.OverlapSphereNonAlloc(blackholeCenter.position, effectRadius, colliderInRange, damagableLayer);

		GameObject otherObj;

		List<Collider> listColliders = new List<Collider>();

		for (int i = 0; i < count; i++)
		{
			otherObj = colliderInRange[i].gameObject;

			suckObject(otherObj);

			listColliders.Add(colliderInRange[i]);
		}

		if (ballsInHoleList.Count > 0)
		{
			cacheHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
			// Hero damage times (1 + crit chance × crit damage) times the magic multiplier and
			// element damage, e.g. 100 × 1.3 × 0.15 × 1 = 19.5.
			float damageMultifier = cacheHero.Attribute_Damage.CurrentValue * (1 + cacheHero.Attribute_CritChance.CurrentValue * cacheHero.Attribute_CritDamage.CurrentValue) * damageMultiplierForPlayerMagic * cacheHero.Attribute_ElementDamage.CurrentValue;

			// Continuing the example with 2 balls and 4 held zombies: 2 × sqrt(1 × 19.5) × 4 / 4 ≈
			// 8.83 is added. zombiesInHoleList counts every zombie still held, not only those
			// found this tick.
			damageToDeal += ballsInHoleList.Count * Mathf.Sqrt(damageMultiplierForPlayerAttack *
				damageMultifier) * zombiesInHoleList.Count / 4;

			// Per-hit damage is the pool split across held zombies, at least 1; 8.83 / 4 floors to
			// 2.
			CalculatedDamageData damage = new CalculatedDamageData(Mathf.Max(1, Mathf.FloorToInt(damageToDeal / zombiesInHoleList.Count)),
																	Relation.none,
																	false,
																	cacheHero.MyGameObject);

			// Equals balls / sqrt(zombies): 2 balls and 4 zombies give 1 (sound and combo on every
			// hit), 1 ball gives 0.5.
			float chancePerbub = ballsInHoleList.Count * Mathf.Sqrt(zombiesInHoleList.Count) / zombiesInHoleList.Count;
			int tempRandom;
			// Draws candidates at random without replacement. Colliders that are not zombies, or
			// lie outside damageRadius, are dropped without a hit. In the example, four hits of 2
			// take the pool from 8.83 to 0.83, and the loop then stops.
			while (listColliders.Count > 0 && damageToDeal >= 1)
			{
				tempRandom = UnityEngine.Random.Range(0, listColliders.Count);

				if (listColliders[tempRandom].GetComponent<ZombieLogic>() != null
					&& (listColliders[tempRandom].transform.position - blackholeCenter.position).magnitude <= damageRadius)
				{
					ExecuteEvents.Execute<IOnAppyDamage>(listColliders[tempRandom].gameObject, null, (x, y) => x.OnApplyDamage(damage, true));

					if (UnityEngine.Random.Range(0.0f, 1.0f) < chancePerbub)
					{
						AudioManager.PlayAudio(m_Audio, hit_sfx, false, UnityEngine.Random.Range(0f, 0.25f));
						AudioManager.PlayAudio(m_Audio, zombie_sfx, false, UnityEngine.Random.Range(0f, 0.25f));
						SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
					}

					damageToDeal -= damage.damage;
				}

				listColliders.RemoveAt(tempRandom);
			}
		}
		counter--;
		if (counter <= 0)
		{
			CancelInvoke("tick");
		}
	}

	/// <summary>
	/// Dispatches on the first matching component: zombie, ZombieTroy, pinball, then ammo; anything
	/// else is ignored.
	/// </summary>
	void suckObject(GameObject obj)
	{
		ZombieLogic tempZL = obj.GetComponent<ZombieLogic>();

		if (tempZL != null)
		{
			// Bosses and the two named ooze types are never caught, only flinched.
			if (tempZL.isBoss || tempZL.zombieName == "Ooze_Slow" || tempZL.zombieName == "Ooze_Poison")
			{
				ExecuteEvents.Execute<CharacterAnim>(obj, null, (x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
			}
			else if ((obj.transform.position - blackholeCenter.position).magnitude <= damageRadius / 2)
			{
				obj.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
				StartCoroutine(suckObjectZombie(obj));
			}
			else
			{
				Rigidbody rb = obj.GetComponent<Rigidbody>();
				StartCoroutine(suckObjectZombie(obj));

				if (rb != null)
				{
					Vector3 directionAffected = (obj.transform.position - blackholeCenter.position);
					// Horizontal parts scale with distance / effectRadius and the vertical part
					// with the remaining fraction, so nearer zombies tilt more upward. For
					// example, effectRadius 5 and offset (3, 1, 0) give about (1.90, 0.37, 0);
					// normalizing keeps only the direction, pointing away from the center.
					directionAffected = new Vector3(directionAffected.x * directionAffected.magnitude / effectRadius,
						directionAffected.y * (effectRadius - directionAffected.magnitude) / effectRadius,
						directionAffected.z * directionAffected.magnitude / effectRadius);
					directionAffected = directionAffected.normalized;
					rb.AddForce(directionAffected * forceStrength, ForceMode.Impulse);
				}
			}
		}
		else if (obj.GetComponent<ZombieTroy>() != null)
		{
			Rigidbody rb = obj.GetComponent<Rigidbody>();

			if (rb != null)
			{
				Vector3 directionAffected = (obj.transform.position - blackholeCenter.position);
				directionAffected = new Vector3(directionAffected.x, 0, directionAffected.z);
				directionAffected = directionAffected.normalized;
				// Negated direction, so ZombieTroy accelerates horizontally toward the center.
				rb.AddForce(-directionAffected * 500, ForceMode.Acceleration);
			}
		}
		else if (obj.GetComponent<PinballPhysicalLogic>() != null)
		{
			// Untagged pinballs are captured; Zombie-tagged pinball objects only get a small
			// horizontal outward push (5000 / 250 = 20).
			if (obj.tag != "Zombie")
			{
				StartCoroutine(suckObjectPinball(obj));
			}
			else
			{
				Rigidbody rb = obj.GetComponent<Rigidbody>();
				if (rb != null)
				{
					Vector3 directionAffected = (obj.transform.position - blackholeCenter.position);
					directionAffected = new Vector3(directionAffected.x, 0, directionAffected.z);
					directionAffected = directionAffected.normalized;
					rb.AddForce(directionAffected * forceStrength / 250, ForceMode.Impulse);
				}
			}
		}
		else if (obj.GetComponent<GenericAmmo>() != null)
		{
			// Only Zombie-tagged ammo is captured and pushed; other ammo is left alone.
			if (obj.tag == "Zombie")
			{
				Rigidbody rb = obj.GetComponent<Rigidbody>();
				StartCoroutine(suckAmmo(obj));

				if (rb != null)
				{
					Vector3 directionAffected = (obj.transform.position - blackholeCenter.position);

					directionAffected = directionAffected.normalized;
					rb.AddForce(directionAffected * forceStrength, ForceMode.Impulse);
				}
			}
		}
	}

	/// <summary>
	/// After a random delay of up to one second, sends a ball-hit event with no ball and a zero
	/// vector, then drops the object from objectsAnimatingList.
	/// </summary>
	IEnumerator animateObject(GameObject other)
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(0, 1.0f));
		ExecuteEvents.Execute<IBallHit>(other, null, (x, y) => x.OnBallHit(null, Vector3.zero));
		objectsAnimatingList.Remove(other);
	}

	IEnumerator suckAmmo(GameObject other)
	{
		// Later ticks on already-held ammo kill it once it is inside damageRadius; only the first
		// call runs the hold below.
		if (ammoInHoleList.Contains(other))
		{
			if ((other.transform.position - blackholeCenter.position).magnitude <= damageRadius)
			{
                other.GetComponent<IDeath>().OnDeath(0, true);
            }
            yield break;
		}
		else
		{
			ammoInHoleList.Add(other);
		}

		Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();

		// Saves the settings the release step puts back; mass is instead set to 1.0 on release.
		RigidbodyConstraints beforeConstraints = otherRigidbody.constraints;
		bool beforeGravity = otherRigidbody.useGravity;
		bool beforeKinematic = otherRigidbody.isKinematic;

		otherRigidbody.useGravity = false;
		otherRigidbody.constraints = RigidbodyConstraints.None;
		otherRigidbody.mass = 500.0f;
		otherRigidbody.isKinematic = false;

		while (counter > 0)
		{
			yield return null;
		}
		// A destroyed Unity object compares equal to null, so killed ammo is not restored or
		// pooled.
		if (other != null)
		{
			otherRigidbody.useGravity = beforeGravity;
			otherRigidbody.constraints = beforeConstraints;
			otherRigidbody.velocity = Vector3.zero;
			otherRigidbody.mass = 1.0f;
			otherRigidbody.isKinematic = beforeKinematic;

			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(other);
		}
	}

	IEnumerator suckObjectPinball(GameObject other)
	{
		// One coroutine per ball; repeat ticks return at once.
		if (ballsInHoleList.Contains(other))
		{
			yield break;
		}

		ballsInHoleList.Add(other);

		PinballGameLogic pinballGameLogic = other.GetComponent<PinballGameLogic>();
		if (pinballGameLogic != null && pinballGameLogic.m_Modifier != null)
		{
			pinballGameLogic.m_Modifier.gameObject.SetActive(false);
		}

		PinballPhysicalLogic pinballPhysic = other.GetComponent<PinballPhysicalLogic>();

		// Physics is paused and the collider made a trigger so the held ball is not pushed by
		// collisions; the reload button stays hidden while any ball is held.
		pinballPhysic.PausePhysic();
		pinballPhysic.DensityAttribute.AddModifier(ballDensityModifier);
		pinballPhysic.ApplyBallPhysicalAttributes(false);

		other.GetComponent<Collider>().isTrigger = true;
		SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;

		// Also ends if the ball or its rigidbody is destroyed, so the cleanup below still runs.
		while (counter > 0 && pinballPhysic != null && pinballPhysic.MyRigidBody != null)
		{
			pinballPhysic.MyRigidBody.isKinematic = true;

			// A ball that reaches damageRadius is parked half that radius above the center at zero
			// scale. Otherwise it moves toward the center at suckBallSpeed units per second, but
			// not while the cannon is activated.
			if ((other.transform.position - blackholeCenter.position).magnitude <= damageRadius)
			{
				other.transform.position = blackholeCenter.position + (Vector3.up * damageRadius/2);
				other.transform.localScale = Vector3.zero;
			}
			else if (!SingleInstance<BattleController>.Instance.Cannon.IsActivated)
			{
				Vector3 directionAffected = (blackholeCenter.position - other.transform.position);
				directionAffected = directionAffected.normalized;
				other.transform.Translate(directionAffected * suckBallSpeed * Time.deltaTime, Space.World);
			}

			yield return null;
		}

		SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

		if (pinballGameLogic != null && pinballGameLogic.m_Modifier != null)
		{
			pinballGameLogic.m_Modifier.gameObject.SetActive(true);
		}
		if(other != null){
			other.GetComponent<Collider>().isTrigger = false;
		}

		if (pinballPhysic != null)
		{
			pinballPhysic.UnpausePhysic();
			pinballPhysic.DensityAttribute.RemoveModifier(ballDensityModifier);
			// Once restored, the ball is relaunched.
			pinballPhysic.OnShoot();
		}
	}

	IEnumerator suckObjectZombie(GameObject other)
	{
		// Repeat ticks only shrink a held zombie; a shrunken suicide-exploder has its
		// attackableLayer set to 0 and is then killed.
		if (zombiesInHoleList.Contains(other))
		{
			if (other.transform.localScale.y > minimumScale)
			{
				if ((other.transform.position - blackholeCenter.position).magnitude <= scaleRadius)
				{
					other.transform.localScale *= scaleMultiplierPerSuck;

					if (other.GetComponent<SuicideExplosionAttack>() != null)
					{
						other.GetComponent<SuicideExplosionAttack>().attackableLayer = 0;
						ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDeath(0, true));
					}
				}
			}
			yield break;
		}
		else
		{
			zombiesInHoleList.Add(other);
		}

		// Caught zombie: effects are suspended, it faces away from the hole, and a mass of
		// 10,000,000 with no gravity makes it near-immovable.
		EffectableObject eo = other.GetComponent<EffectableObject>();
		eo.SetActive(false);

		Vector3 initialScale = other.transform.localScale;
		Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();


		float returnScaleTimer = returnToNormalScaleTime;

		other.transform.rotation = Quaternion.LookRotation(other.transform.position - this.transform.position);
		otherRigidbody.constraints = RigidbodyConstraints.None;
		otherRigidbody.mass = 10000000;
		otherRigidbody.drag = 2.5f;
		otherRigidbody.useGravity = false;

		// Faint lasts the remaining effect time in seconds, e.g. 12 ticks left at 2 per second is
		// 6 seconds.
		ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.EnterFaint(counter / ticksPerSecond));

		if (other.GetComponent<ZombieAnimLogic>().isActiveAndEnabled)
		{
			other.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
		}

		// Waits the randomized infinite-mass time, capped by the effect's remaining time.
		float tempIMT = UnityEngine.Random.Range(infiniteMassTime * 0.9f, infiniteMassTime * 1.1f);
		if(tempIMT < counter / ticksPerSecond){
			yield return new WaitForSeconds(tempIMT);
		}
		else{
			yield return new WaitForSeconds(counter/ticksPerSecond);
		}

		// After that, mass 500 lets the tick forces move it; settings are reapplied every frame
		// until counter runs out.
		while (counter > 0)
		{
			otherRigidbody.constraints = RigidbodyConstraints.None;
			otherRigidbody.mass = 500;
			otherRigidbody.drag = 2.5f;
			otherRigidbody.useGravity = false;
			other.transform.rotation = Quaternion.LookRotation(other.transform.position - this.transform.position);
			yield return null;
		}



		eo.SetActive(true);
		otherRigidbody.mass = 9999999;
		otherRigidbody.useGravity = true;

		// OnFallOnGround is passed as the landing callback and finishes the release; X and Z
		// position are frozen so the zombie only rises and falls.
		if (ExecuteEvents.CanHandleEvent<IFaintable>(other))
		{
			ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.BlowIntoAir(3, true, OnFallOnGround));
		}

		otherRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;

		if (swapZombieRatio > 0)
		{
			float swapZombieRand = UnityEngine.Random.Range(0f, 1f);
			// On a swap, a random swappable object is spawned at the zombie with random rotation
			// and made dynamic and active. The zombie is then killed and removed, skipping the
			// scale return below.
			if (swapZombieRand < swapZombieRatio)
			{
				GameObject objectSwap = CustomMethods.GetRandomItemFromArray<GameObject>(swappableObjects);
				if (objectSwap != null)
				{
					GameObject temp = Instantiate(objectSwap, other.transform.position,
						UnityEngine.Quaternion.Euler(UnityEngine.Random.insideUnitSphere * 360));

					Rigidbody tempRB = temp.GetComponent<Rigidbody>();
					if (tempRB != null)
					{
						tempRB.isKinematic = false;
						tempRB.useGravity = true;
					}

					ExecuteEvents.Execute<IActive>(temp, null, (x, y) => x.SetActive(true));
				}
				ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDeath(0, true));
				ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDisappear());

				yield break;
			}
		}

		// Target scale comes from ZombieLogic when present, otherwise the scale saved when it was
		// caught.
		Vector3 initScaleValue = initialScale;

		ZombieLogic tempZL = other.GetComponent<ZombieLogic>();
		if(tempZL != null){
			initScaleValue = tempZL.getInitScale();
		}

		while (returnScaleTimer > 0
			&& other != null)
		{
			// The lerp factor rises from 0 to 1 over returnToNormalScaleTime, so each frame closes
			// a growing share of the remaining gap.
			other.transform.localScale = Vector3.Lerp(other.transform.localScale,
				initScaleValue,
				(returnToNormalScaleTime - returnScaleTimer) / returnToNormalScaleTime);
			returnScaleTimer -= Time.deltaTime;
			yield return null;
		}

		// Applies the minimizer battle effect with minimizeDuration and minimizeDegree.
		if (minimizeZombiesOnComplete)
		{
			BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.minimizer, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
			effect.param = new BattleEffect.BasicParam();
			effect.param.duration = minimizeDuration;
			effect.param.initDegree = minimizeDegree;

			if (effect != null)
			{
				ExecuteEvents.Execute<IEffectable>(other, null, (x, y) => x.Add(effect,false));
			}
		}
	}

	void OnDestroy()
	{
		// Zombies still listed have not landed yet, so their rigidbody constraints are freed.
		if (zombiesInHoleList.Count > 0)
		{
			Rigidbody rigidBody;
			foreach (GameObject g in zombiesInHoleList)
			{
				rigidBody = g.GetComponent<Rigidbody>();
				rigidBody.constraints = RigidbodyConstraints.None;
			}
		}

		blackholeExists = false;
	}

    /// <summary>
    /// Landing callback from BlowIntoAir. Removing the zombie from the list lets OnDestroy skip it
    /// and lets a later tick catch it again.
    /// </summary>
    void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
   {
    if (zombiesInHoleList.Count > 0 && zombiesInHoleList.Contains(go))
        {
            zombiesInHoleList.Remove(go);
        }
        // Keeps only yaw so the zombie stands upright.
        go.transform.localEulerAngles = new Vector3(0, go.transform.localEulerAngles.y, 0);

        Rigidbody otherRigidbody = go.GetComponent<Rigidbody>();
        // Freezes height and tipping, and heavy drag keeps it from sliding after the fall.
        otherRigidbody.constraints =  RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        otherRigidbody.mass = 999;
        otherRigidbody.drag = 10f;
        otherRigidbody.angularDrag = 10f;
        otherRigidbody.useGravity = true;

        ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.ExitFaint());
        ExecuteEvents.Execute<CharacterAnim>(go, null, (x, y) => x.OnAnimStandUp());

        CharacterPhysics cPhysics = go.GetComponent<CharacterPhysics>();
        if (cPhysics != null)
        {
            // Cleared so this callback does not fire again; a zombie that died while held is
            // removed here.
            cPhysics.delegateOnFallOnGround = null;
            IHealth health = go.GetComponent<IHealth>();
            if (health.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
            }
        }
    }
}

/*
 * Surrounds the ball with a sphere trigger and a particle field that follows it. Enemies entering
 * the trigger are caught by chance, and catches are limited to active, grounded, upright, non-boss
 * ZombieLogic targets. A caught enemy gets a drag effect and, from level 3, some damage. While the
 * ball is on the ground, caught enemies are pulled toward it; if they leave then, they receive a
 * reverse effect, plus poison at level 5. Level-based properties set the radius, chance, effect
 * duration and damage multiplier, and DelayStart applies the radius once the battle begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_SpaceSwirl : BallModifier
{
	public GameObject dragFxPrefab;
	public GameObject field;
	public ParticleSystem fieldLight;

	bool isShowing
	{
		get
		{
			return field.activeInHierarchy;
		}
	}

	bool withGhost
	{
		get
		{
			return (level>=3);
		}
	}

	bool withBoost
	{
		get
		{
			return (level>=5);
		}
	}

	float radius
	{
		get
		{
			switch (level) 
			{	
			case 1:
			case 2:
				return 3;
			case 3:
				return 3.5f;
			case 4:
				return 4;
			case 5:
				return 4.5f;
			default:
				return 3;
			}
		}
	}

	float probability
	{
		get{
			switch (level) 
			{
			case 1:
				return 0.3f;
			case 2:
			case 3:
				return 0.35f;
			case 4:
			case 5:
				return 0.4f;
			default:
				return 0.3f;
			}
		}
	}

	float duration
	{
		get{
			switch (level) 
			{
			case 1:
				return 3;
			case 2:
			case 3:
				return 3.5f;
			case 4:
			case 5:
				return 4;
			default:
				return 3;
			}
		}
	}

	float damageMultiplier
	{
		get{
			switch (level)
			{
			case 1:
			case 2:
				return 0;
			case 3:
				return 0.2f;
			case 4:
			case 5:
				return 0.3f;
			default:
				return 0;
			}
		}
	}

	public bool showGizmos;
	public DamageCalculator.Param param;
	public AudioClip[] audio_suck;
	private BattleEffect.BasicParam effectParam;

	/// <summary>
	/// Caught colliders; only these are pulled in OnTriggerStay and given effects on exit.
	/// </summary>
	private List<Collider> affecttedZombies = new List<Collider>();
	SphereCollider rangeTrigger;

	protected override void OnEnable ()
	{
		base.OnEnable ();
		field.SetActive (true);

		rangeTrigger = GetComponent<SphereCollider>();
		StartCoroutine(DelayStart());
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		field.SetActive (false);
	}

	IEnumerator DelayStart()
	{
		// The trigger and particle sizes wait for battle start; for example, at level 4 the radius
		// is 4, the field particles start at size 16 and the light at size 12.
		yield return new WaitUntil(()=>SingleInstance<BattleController>.Instance.IsBattleBegan);

		rangeTrigger.radius=radius;
		var mainModule=field.GetComponent<ParticleSystem>().main;
		mainModule.startSize=radius*4;
		var mainModuleLight=fieldLight.main;
		mainModuleLight.startSize=radius*4-4;
	}

	protected override void Update ()
	{
		base.Update();
		// The field sits just under the ball's centre every frame.
		field.transform.position = transform.position + Vector3.down*0.49f;
	}

	void OnTriggerEnter(Collider other)
	{
		// Clearing any earlier entry first keeps a re-entering collider from being listed twice.
		affecttedZombies.Remove(other);
		if(CustomMethods.HasLayer(other.gameObject, hitLayer.value))
		{
			ZombieLogic logic=other.GetComponent<ZombieLogic>();
			if(logic!=null 
				&& logic.IsActivated
				&& !logic.IsUnderground
				&& !logic.isCrawling
				&& !logic.IsFallDown
				&& !logic.isInTheAir
				&& !logic.isBoss)
			{
				// At level 1 the catch chance is 30%; at levels 4 and 5 it is 40%.
				if(Random.Range(0f,1f)<probability)
				{
					var drag=SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dragFxPrefab, other.transform.position, other.transform);
					drag.SetActive(true);

					if(withGhost)
					{
						// The shared param field is overwritten on each catch with the level's
						// multiplier (0.2 at level 3, 0.3 at levels 4–5).
						param.elementMultiplier=damageMultiplier;
						Character character=null;
						var characterOfZombie=other.GetComponent<IAttributeContainerReference<Character>>();
						if(characterOfZombie!=null)
						{
							character=characterOfZombie.GetClassInstance();
						}
						CalculatedDamageData cdd=DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, character, 1, gameObject, param );
						ExecuteEvents.Execute<DamagableZombieLogic>(other.gameObject, null, delegate(DamagableZombieLogic x, BaseEventData y) {
							x.OnApplyDamage(cdd, true);
						});
					}

					affecttedZombies.Add(other);
					playAudio(audio_suck);
				}
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		if(affecttedZombies.Contains(other) 
			&& GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
		{
			Rigidbody rigidbody=other.attachedRigidbody;
			rigidbody.AddForce(GetForce(other.transform.position));
		}
	}

	void OnTriggerExit(Collider other)
	{
		// The exit effects are given only while the ball is grounded; the collider is removed from
		// the list in either case.
		if(affecttedZombies.Contains(other) 
			&& GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
		{
			var effectable=other.GetComponent<IEffectable>();
			if(effectable!=null)
			{
				// The shared effectParam is reset before each Get; at level 5 the reverse effect
				// lasts 4 seconds and the poison lasts 8.
				effectParam.duration=duration;
				var effect=(BattleEffectReverse)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reverse, effectParam, owner);
				effect.SetParam(withBoost);
				effectable.Add(effect);

				if(withBoost)
				{
					effectParam.duration=duration*2;
					var effect2=(BattleEffectPoison)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, effectParam, owner);
					effectable.Add(effect2);
				}
			}
		}
		affecttedZombies.Remove(other);
	}

	private void OnDrawGizmos()
	{
		if(showGizmos)
		{
			Gizmos.color = new Color(1, 0.3f, 0.2f, 0.5f);
			Gizmos.DrawSphere(transform.position, radius);
		}
	}

	/// <summary>
	/// The pull takes the x part of the normalized direction toward the ball and the z part only
	/// when it points to lower z, scaled by 80000 + 10000*level (110000 at level 3).
	/// </summary>
	private Vector3 GetForce(Vector3 origin)
	{
		Vector3 direction=transform.position-origin;
		var direction_normal=direction.normalized;
		return new Vector3(direction_normal.x, 0, (transform.position-origin).normalized.z>0?0:(transform.position-origin).normalized.z)*(80000+10000*level);
	}
}

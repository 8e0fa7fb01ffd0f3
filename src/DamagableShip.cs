/*
 * Stands in as the damage target for the player's ship and forwards each hit to the current hero,
 * who owns the real health. Static events let other code rewrite the damage before it counts, and
 * then rewrite the damage or the target before it reaches the hero. Update mirrors the hero's
 * death state every frame, and the health properties read from the hero cached there. Each
 * accepted hit also plays a sound, updates the battle totals and spawns a hit effect at the anchor
 * closest to the source.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableShip : MonoBehaviour, IHealth, IDeath, IOnAppyDamage, IDamagable, IUnitSpaceType, IAttributeContainerReference<Character>
{
	public GameObject fx_damaged;
	
	public Transform[] fx_damaged_anchors;

	public AudioClip[] sfx_OnReceiveDamage;

	protected AudioSource m_Audio;

	bool isDead;

	Hero m_Hero;

	public static event BeforeSufferDamage beforeSufferDamage;

	public delegate void BeforeSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData);

	public static event BeforeApplyDamageToHero beforeApplyDamageToHero;

	public delegate void BeforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo);

	void OnEnable()
	{
		m_Audio = GetComponent<AudioSource>();
	}

	void OnDisable()
	{
		// Clears every subscriber of the static event, for all ships, so handlers must subscribe
		// again after a ship is re-enabled.
		beforeSufferDamage = null;
	}

	void Update()
	{
		if (GlobalGameController.initialized == false) return;

		m_Hero = (Hero)GetClassInstance();

		// Reports the ship as alive when there is no hero or the hero has no health component.
		if (m_Hero == null || m_Hero.MyHealth == null)
		{
			isDead = false;
		}
		else
		{
			isDead = m_Hero.MyHealth.IsDead;
		}
	}

	#region IAttributeContainerReference
	public void SetClassInstance(Character data) {}

	public Character GetClassInstance()
	{
		return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
	}
	#endregion

	#region IUnitSpaceType
	public UnitSpaceType GetUnitSpaceType => UnitSpaceType.ground | UnitSpaceType.air;
	#endregion

	#region IDamagable
	public bool IsDamagable => true;

	public bool IsDamagableToPlayer => false;

	public bool IsDamagableToZombie => true;

	public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
		// Subscribers may change the damage by reference; a result of zero or less aborts before
		// any sound, counting or forwarding.
		beforeSufferDamage?.Invoke(this, ref damageData);

        if (damageData.damage <= 0)
        {
			return;
        }

        AudioManager.PlayAudio(m_Audio, sfx_OnReceiveDamage);

		SingleInstance<BattleController>.Instance.totalDamageCountReceived++;
		
		// Every accepted hit is counted, but hits of 100000 or more, such as fever-scaled ones,
		// add nothing to the damage total.
		if (damageData.damage < 100000)
		{
			SingleInstance<BattleController>.Instance.totalDamageReceived += damageData.damage;
		}

        GameObject heroGo = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;
		// Subscribers may alter the damage or redirect it to another object by replacing heroGo.
		beforeApplyDamageToHero?.Invoke(this, ref damageData, ref heroGo);

		// Forwards the hit to every IOnAppyDamage component on the target, with their default
		// effect setting.
		ExecuteEvents.Execute<IOnAppyDamage>(heroGo, null, (x, y) => x.OnApplyDamage(damageData));
		
		if (showDamageFx)
		{
			SpawnDamagedFx(damageData.source);
		}
	}
	#endregion

	void SpawnDamagedFx(GameObject source)
	{

		Transform keyAnchor = null;

		if (source == null)
		{
			keyAnchor = CustomMethods.GetRandomItemFromArray(fx_damaged_anchors);
		}
		else
		{
			// Chooses the anchor nearest the source along x only. For a source at x = 4 and
			// anchors at 0, 3 and 10, the anchor at 3 wins with distance 1. Anchors more than 999
			// units away are never chosen.
			float minDistance = 999;

			for (int i = 0; i < fx_damaged_anchors.Length; i++)
			{
			    float distance;
			    var fxPosition = fx_damaged_anchors[i].position;
			    distance = Mathf.Abs(fxPosition.x - source.transform.position.x);

				if (distance < minDistance)
				{
					minDistance = distance;

					keyAnchor = fx_damaged_anchors[i];
				}
			}
		}

		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_damaged, keyAnchor.position, keyAnchor.rotation, null);
	}

	protected float getHealth(Hero hero)
	{
		return hero.MyHealth.CurrentHP;
	}

	protected float getMaxHealth(Hero hero)
	{
		return hero.MyHealth.MaxHP;
	}

	#region Implementation of IDeath
	public void OnDeath(int deadWay = 0, bool random = true)
	{
	}


	public void OnDisappear()
	{
	}

	#endregion

	#region Implementation of IHealth
	public void OnHealed(int amount)
	{
	}

	public void Revive(float reviveHPMultiplier)
	{
	}


	public bool IsDead
	{
		get => isDead;
		set { }
	}

	public int MaxHP
	{
		get
		{
			// Reads the hero cached by Update; the setter ignores writes because the hero owns the
			// value.
			return m_Hero.MyHealth.MaxHP;
		}
		set { }
	}

	public int CurrentHP
	{
		get
		{
			return m_Hero.MyHealth.CurrentHP;
		}
		set { }
	}
	
	#endregion
}

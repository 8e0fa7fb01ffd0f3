/*
 * Base for power-up drones. On Awake it stores its starting scale and audio source, and it also
 * holds its owning power-up. It can resize itself relative to that starting size and switch tier
 * effect objects. It can also push one configured battle effect onto a collider on an enemy or
 * destructible layer. Subclasses call ApplyEffect from their own hit handling and override
 * SetTier.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Drone : MonoBehaviour, IEvolvable, IHasOwner<PowerUp>
{
    [System.Serializable]
    public class EffectAttribute
    {
        public BattleEffectName type;
        public BattleEffect.BasicParam attributeOptions;

        public EffectAttribute(){}
    }

    public EffectAttribute normalEffect;
    public AudioClip[] sfx_hit;
    public GameObject hitEffect;

	protected PowerUp powerup;

    protected Vector3 initScale;
	protected AudioSource m_Audio;

    public GameObject[] tierFxs;
    protected int currentTier;

	public PowerUp MyPowerup
	{
		set
		{
			powerup = value;
		}
	}

    int DamagableLayer
    {
        // The two masks are joined with bitwise OR, so either layer counts.
        get { return GlobalSettings.enemyLayer | GlobalSettings.destructable; }
    }

    public virtual void Awake()
    {
        initScale = transform.localScale;
		m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Example: a start scale of 2 and multiplier 1.5 gives 3. Each call scales from the start, so
    /// repeated calls never compound.
    /// </summary>
    public virtual void SetSize(float scaleMultiplier = 1)
    {
        transform.localScale = initScale * scaleMultiplier;
    }

    public void ApplyEffect(Collider other)
    {
        // A zero duration or zero degree turns the configured effect off.
        if (normalEffect.type == BattleEffectName.None 
          || normalEffect.attributeOptions.duration == 0 || normalEffect.attributeOptions.initDegree == 0)
              return;

        if ( other.gameObject.HasLayer( DamagableLayer ) == true )
        {
            if (normalEffect.type == BattleEffectName.None)
                return;

            if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
            {
                // The current hero is passed as the source of the effect.
                var battleEffect = Singleton<BattleEffectPool>.Instance.Get(normalEffect.type,
                                   normalEffect.attributeOptions, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

                if (battleEffect != null)
                {
                    // 해당 effect를 맞은 객체에 보냄
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null,
                        (x, y) => x.Add(battleEffect));
                }
            }
        }
    }

	public virtual void SetOwner(PowerUp _powerup)
	{
		powerup = _powerup;
	}

	public PowerUp GetOwner()
	{
		return powerup;
	}

    /// <summary>
    /// Tiers count from 1, so tier n shows tierFxs[n-1]. With three effects, tier 2 turns on index
    /// 1 and turns off 0 and 2. Tier 3 turns on index 2 and leaves the others as they were. Tier 0
    /// changes nothing.
    /// </summary>
    public virtual void SetTier(int _tier)
	{
		currentTier = _tier;

		for(int i = 0; i < tierFxs.Length; ++i)
		{
			if(i == currentTier - 1)
				tierFxs[i].SetActive(true);
			else if(currentTier - 1 >= 0 && currentTier - 1 < tierFxs.Length - 1)
			{
				if(tierFxs[currentTier - 1] != tierFxs[i])
					tierFxs[i].SetActive(false);
			}
		}
	}

	public int Tier
	{
		get
		{
			return currentTier; 
		}
	}

	public int MaxTier
	{
		get;set;
	}
}

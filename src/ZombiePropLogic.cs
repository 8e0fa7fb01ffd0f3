using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A prop that fights as a zombie of the zombie database (zombieName): it takes part in phase
/// groups and stage counts like a zombie, holds its own copy of the zombie's data and tier, and is
/// activated by its group.
/// </summary>
public class ZombiePropLogic : AbstractCharacterLogic, IAttributeContainerReference<Character>, IEvolvable
{
    public string zombieName;

    protected Zombie zombieInstance;

    public Zombie ZombieInstance { get { return zombieInstance; } }

    public override string CharacterName { get { return zombieName; } }

    protected virtual void Awake()
    {
        m_Collider = GetComponent<Collider>();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Effectable = GetComponent<EffectableObject>();
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// The first activation takes a copy of the zombie's data when none was given.
    /// </summary>
    public override void SetActive(bool active)
    {
        if (active && zombieInstance == null)
        {
            Zombie template = Singleton<ZombiePool>.Instance.GetZombie(zombieName);
            if (template != null)
            {
                Zombie instance = template.Clone();
                ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null, (x, y) => x.SetClassInstance(instance));
            }
        }
        isActivated = active;
        if (active && delegateOnCharacterActivated != null)
            delegateOnCharacterActivated(this);
    }

    public override void EnterPhase(int phase)
    {
        if (!isActivated)
            SetActive(true);
    }

    public void SetClassInstance(Character data)
    {
        zombieInstance = (Zombie)data;
        zombieInstance.MyGameObject = gameObject;
    }

    public Character GetClassInstance()
    {
        return zombieInstance;
    }

    public int Tier { get { return zombieInstance == null ? 1 : zombieInstance.Tier; } }

    public int MaxTier
    {
        get { return zombieInstance == null ? 3 : zombieInstance.MaxTier; }
        set
        {
            if (zombieInstance != null)
                zombieInstance.MaxTier = value;
        }
    }

    public void SetTier(int tier)
    {
        if (zombieInstance != null)
            zombieInstance.SetTier(tier);
    }
}

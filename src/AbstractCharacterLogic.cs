using UnityEngine;

/// <summary>
/// Base of the battle characters (heroes, zombies, humans, zombie props): the physics, effect and
/// audio components they drive, and their activation.
/// </summary>
public abstract class AbstractCharacterLogic : MonoBehaviour, IActive
{
    protected Collider m_Collider;
    protected Rigidbody m_Rigidbody;
    protected EffectableObject m_Effectable;
    protected AudioSource m_Audio;
    protected bool isActivated;

    /// <summary>
    /// Called by a character each time it is activated.
    /// </summary>
    public System.Action<AbstractCharacterLogic> delegateOnCharacterActivated;

    /// <summary>
    /// The data name the pools know the character by.
    /// </summary>
    public abstract string CharacterName { get; }

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }

    public bool IsActivated
    {
        get { return isActivated; }
    }

    /// <summary>
    /// Called when the stage the character belongs to enters a new phase.
    /// </summary>
    public abstract void EnterPhase(int phase);
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The rigidbody and collider control of a character that can be knocked about (HumanLogic,
/// ZombieLogic).
/// </summary>
public interface CharacterPhysics : IEventSystemHandler
{
    Rigidbody CurrentRigidbody { get; }
    bool IsOnGround { get; }
    /// <summary>
    /// Called once the character lands after being blown into the air.
    /// </summary>
    System.Action<GameObject, CharacterPhysics> delegateOnFallOnGround { get; set; }
    void FreeRigidboy();
    void ConstraintRigidbody();
    void FreezeRigidbody();
    void ToggleCollider(bool enable);
}

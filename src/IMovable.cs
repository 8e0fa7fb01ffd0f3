using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that walks to a destination, turns and moves in a direction.
/// </summary>
public interface IMovable : IEventSystemHandler
{
    bool IsMovable { get; set; }
    float CurrentMovementSpeed { get; }
    bool HasDestination { get; }
    Vector3 CurrentDestination { get; set; }
    LayerMask UnwalkableLayer { get; }
    void SetDestination(Vector3 destination);
    void SetDestination(Transform destination);
    void ClearDestination();
    bool RotateTo(Vector3 target, float rotateSpeedMultiplier = 1f);
    void Move(Vector3 direction, float moveSpeedMultiplier = 1f);
}

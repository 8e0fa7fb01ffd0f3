using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Told when a ball hits its object, with the ball's collider and the contact point.
/// </summary>
public interface IBallHit : IEventSystemHandler
{
    void OnBallHit(Collider ball, Vector3 position);
}

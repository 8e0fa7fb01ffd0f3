using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A ball part told when the cannon takes the ball back.
/// </summary>
public interface IPinballOnRetrieved : IEventSystemHandler
{
    void OnRetrieved();
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that may carry a shield.
/// </summary>
public interface IShieldOwner : IEventSystemHandler
{
    IShield Shield { get; }
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drops items (coins, hp, energy, ...) when its object is hit or dies.
/// </summary>
public interface IDropItem : IEventSystemHandler
{
    GameObject DropItemOnDeath();
    GameObject DropItemOnHit();
}

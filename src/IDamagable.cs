using UnityEngine.EventSystems;

/// <summary>
/// Whether an object takes damage at all, and from the player's side or the zombies' side.
/// </summary>
public interface IDamagable : IEventSystemHandler
{
    bool IsDamagable { get; }
    bool IsDamagableToPlayer { get; }
    bool IsDamagableToZombie { get; }
}

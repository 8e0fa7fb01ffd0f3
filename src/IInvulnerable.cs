using UnityEngine.EventSystems;

/// <summary>
/// An object that can be made to take no damage for a time.
/// </summary>
public interface IInvulnerable : IEventSystemHandler
{
    bool Invulnerable { get; }
    void EnterInvulnerable(float time = 100000000f);
    void ExitInvulnerable();
}

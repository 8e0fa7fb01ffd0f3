using UnityEngine.EventSystems;

/// <summary>
/// Hit points of an object.
/// </summary>
public interface IHealth : IEventSystemHandler
{
    bool IsDead { get; }
    int CurrentHP { get; set; }
    int MaxHP { get; set; }
    void OnHealed(int amount);
}

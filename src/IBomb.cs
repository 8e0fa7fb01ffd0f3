using UnityEngine.EventSystems;

/// <summary>
/// Something that explodes, at once or after a delay.
/// </summary>
public interface IBomb : IEventSystemHandler
{
    void Explode(float delay = 0f);
    void Explode(ExplosionParameter data, float delay = 0f);
}

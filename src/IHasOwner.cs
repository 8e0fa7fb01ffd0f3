using UnityEngine.EventSystems;

/// <summary>
/// An object sent by an owner (the character whose attributes its damage uses).
/// </summary>
public interface IHasOwner<T> : IEventSystemHandler
{
    void SetOwner(T owner);
    T GetOwner();
}

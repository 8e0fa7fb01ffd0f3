using UnityEngine.EventSystems;

/// <summary>
/// A component that holds the data instance (a Character) behind its object.
/// </summary>
public interface IAttributeContainerReference<T> : IEventSystemHandler
{
    T GetClassInstance();
    void SetClassInstance(T instance);
}

using UnityEngine.EventSystems;

/// <summary>
/// An object with an element.
/// </summary>
public interface IElemental : IEventSystemHandler
{
    ElementType GetElement();
    void SetElement(ElementType element);
}

using UnityEngine;

/// <summary>
/// The element of a character's object: setting it sets the element of the character data (so
/// damage uses it) and of the element renderers under the object. The element indicator over the
/// character is hidden once an elemental hit has revealed the relation.
/// </summary>
public class ElementOwner : MonoBehaviour, IElemental
{
    public ElementType element;
    public GameObject uiIndicator;

    public ElementType GetElement()
    {
        Character character = GetCharacter();
        return character != null ? character.Element : element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
        Character character = GetCharacter();
        if (character != null)
            character.Element = _element;
        foreach (ElementRenderer elementRenderer in GetComponentsInChildren<ElementRenderer>(true))
            elementRenderer.SetElement(_element);
    }

    public void ShowUIIndicator(bool show)
    {
        if (uiIndicator != null)
            uiIndicator.SetActive(show);
    }

    Character GetCharacter()
    {
        IAttributeContainerReference<Character> characterRef = GetComponent<IAttributeContainerReference<Character>>();
        return characterRef != null ? characterRef.GetClassInstance() : null;
    }
}

using System;
using UnityEngine;

/// <summary>
/// A renderer whose material follows an element. After each change of element the listener set
/// in delegateOnRendererElementChanged is told, so tints built on the old material can be rebuilt.
/// </summary>
public class ElementRenderer : MonoBehaviour
{
    public ElementalMaterial materials = new ElementalMaterial();
    public Action<ElementRenderer, ElementType> delegateOnRendererElementChanged;

    ElementType element;

    public ElementType GetElement()
    {
        return element;
    }

    /// <summary>
    /// An element without a material leaves the renderer as it is.
    /// </summary>
    public void SetElement(ElementType _element)
    {
        Material mat = materials.GetMat(_element);
        Renderer m_Renderer = GetComponent<Renderer>();
        if (mat == null || m_Renderer == null)
            return;
        element = _element;
        m_Renderer.sharedMaterial = mat;
        if (delegateOnRendererElementChanged != null)
            delegateOnRendererElementChanged(this, _element);
    }
}

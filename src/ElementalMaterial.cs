using UnityEngine;

/// <summary>
/// One material per element, for objects whose look follows their element.
/// </summary>
[System.Serializable]
public class ElementalMaterial
{
    public Material none;
    public Material water;
    public Material fire;
    public Material electricity;
    public Material nature;

    /// <summary>
    /// Null for an element without a material.
    /// </summary>
    public Material GetMat(ElementType element)
    {
        switch (element)
        {
            case ElementType.None: return none;
            case ElementType.Water: return water;
            case ElementType.Fire: return fire;
            case ElementType.Electricity: return electricity;
            case ElementType.Nature: return nature;
            default: return null;
        }
    }
}

/*
 * Holds a modifier value, its algorithm type and an id drawn from a static counter that every
 * instance shares.
 */
using UnityEngine;

[System.Serializable]
public struct AttributeModifier
{
    public static int uniqueHashCode;

    public float value;
    public int hashCode;
    public AttributeModifierAlgorithmType algorithmType;

    public AttributeModifier(float _value, AttributeModifierAlgorithmType _algorithmType)
    {
        value = _value;
        algorithmType = _algorithmType;
        // Pre-increment means the first constructed modifier gets id 1, while default-initialized
        // ones keep 0.
        uniqueHashCode++;
        hashCode = uniqueHashCode;
    }

    public void SetValue(float _value)
    {
        value = _value;
    }
}

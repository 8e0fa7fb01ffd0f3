/*
 * Describes a modifier aimed at a named character attribute and builds its AttributeModifier
 * lazily, so instances whose fields were set without this constructor still get one on first read.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[System.Serializable]
public struct CharacterAttributeModifier
{
    public CharacterAttributeName attributeName;
    public float attributeModValue;
    public AttributeModifierAlgorithmType algorithm;
    public float modDuration;

    private AttributeModifier mod;
    private bool initialized;

    public CharacterAttributeModifier(CharacterAttributeName _attributeName, float _value, AttributeModifierAlgorithmType _algorithm)
    {
        attributeModValue = _value;
        attributeName = _attributeName;
        algorithm = _algorithm;
        modDuration = -1;

        mod = new AttributeModifier(attributeModValue, algorithm);
        initialized = true;
    }

    public AttributeModifier Mod
    {
        get
        {
            if (!initialized)
            {
                // Built from the fields as they are on first read, so later changes to
                // attributeModValue or algorithm do not reach the cached mod.
                mod = new AttributeModifier(attributeModValue, algorithm);
                initialized = true;
            }
            return mod;
        }
    }
}

/*
 * Serializable pairing of an attribute name string with a tendency curve; the enum form of the
 * name is parsed on the first read of AttributeName and cached, and the parse is not retried.
 */
using UnityEngine;

[System.Serializable]
public class AttributeTendency {

	public string attributeName;
	public AttributePointPlan.Tendency tendency;
    bool convertedAttributeName = false;

    CharacterAttributeName m_AttributeName;

    public CharacterAttributeName AttributeName
    {
        get 
        {
            if (!convertedAttributeName)
            {
                convertedAttributeName = true;
                EnumExtensions.TryParseEnum<CharacterAttributeName>(m_AttributeName, attributeName, out m_AttributeName);
            }
            return m_AttributeName; 
        }

    }
}

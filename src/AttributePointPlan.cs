/*
 * Picks which character attribute to recommend spending a point on. Each registered attribute gets
 * a score from a linear tendency that drops as its upgrade level rises, plus any matching
 * tendencies from the given talents. Attributes are registered through Add, and
 * GetRecommendedAttribute then walks the map and keeps the highest score.
 */
using System.Collections.Generic;
using UnityEngine;


public class AttributePointPlan
{
    public class AttributeWeight
    {
        public CustomAttribute attribute;
        public Tendency baseTendency;

        public AttributeWeight()
        {
            
        }
    }

    [System.Serializable]
    public class Tendency
    {
        public int initValue = 50;
        public int valueMod = -5;
        
        public Tendency()
        {
            
        }


        /// <summary>
        /// The score falls linearly with invested points: with the defaults 50 and -5, three points
        /// give 50 + 3 * -5 = 35, and eleven give -5.
        /// </summary>
        public int CurrentValue(int investedPoints)
        {
            return initValue + investedPoints * valueMod;
        }
    }
    
	Dictionary<CharacterAttributeName, AttributeWeight> dictionary;

	public AttributePointPlan()
	{
		dictionary = new Dictionary<CharacterAttributeName, AttributeWeight>(8);
	}

	public Dictionary<CharacterAttributeName, AttributeWeight> WeightDictionary
    {
        get { return dictionary; } 
    }

	public void Add(CharacterAttributeName attributeName, Tendency _tendency, CustomAttribute _attribute)
	{
		// A second Add for a name that is already present is ignored, so the first tendency and
		// attribute registered stay in place.
		if (!dictionary.ContainsKey(attributeName))
	    {
	        AttributeWeight temp = new AttributeWeight
	        {
	            attribute = _attribute,
	            baseTendency = _tendency
	        };
	        dictionary.Add(attributeName, temp);
	    }
	}

	public CharacterAttributeName GetRecommendedAttribute(List<Talent> talents)
	{
        // Because the best score starts at 0, an attribute wins only with a score of zero or more;
        // if the map is empty or every score is negative, Attack is returned.
        CharacterAttributeName mostWantedAttribute = CharacterAttributeName.Attack;
        int mostWantednumber = 0;
        foreach (var valuePair in dictionary)
        {
            AttributeWeight tempAttributeWeight = valuePair.Value;
           
		    int tempValue = valuePair.Value.baseTendency.CurrentValue(tempAttributeWeight.attribute.upgradeLevel);
			for(int i = 0; i< talents.Count; i++){
				if (talents [i].data.attributeTendency != null) {
					for (int j = 0; j < talents [i].data.attributeTendency.Count; j++) {
						if (talents [i].data.attributeTendency [j].AttributeName == valuePair.Key) {
							// Talent tendencies are evaluated at the attribute's own upgrade
							// level, so at level 3 a talent tendency with initValue 20 and
							// valueMod -2 adds 20 - 2 * 3 = 14.
							tempValue += talents [i].data.attributeTendency [j].tendency.CurrentValue (tempAttributeWeight.attribute.upgradeLevel);
						}
					}
				}

			}
				// With >=, a tie goes to whichever attribute comes later in the dictionary's
				// enumeration.
				if (tempValue >= mostWantednumber)
		        {
		            mostWantednumber = tempValue;
		            mostWantedAttribute = valuePair.Key;
		        }
		    
        }
        
        return mostWantedAttribute;
    }

}

/*
 * Holds the four-element cycle behind damage: each of Water, Fire, Nature and Electricity is
 * strong against one element and weak against another. Helpers map a relation to the symbol and
 * color shown with damage. Random picks draw from the enum values 1 to 4, and the resistance
 * lookup turns an element into its matching character attribute.
 */
using UnityEngine;


public class ElementRelation  {

    /// <summary>
    /// Channel values are written on the 0 to 255 scale and divided by 255 because Color takes 0 to
    /// 1.
    /// </summary>
    public static Color damgeColorNormal = new Color(220.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
    public static Color dmageColorStrong = new Color(69.0f / 255.0f, 244.0f / 255.0f, 231.0f / 255.0f);
    public static Color damgeColorWeak = new Color(205.0f / 255.0f, 207.0f / 255.0f, 208.0f / 255.0f);

    /// <summary>
    /// Unknown relation values fall through to none and return a blank space.
    /// </summary>
    public static char GetElementRelationSymbol(Relation relation)
    {
        switch (relation)
        {
            default:
            case Relation.none: return ' ';
            case Relation.strong: return '▲';
            case Relation.weak: return '▼';
        }
    }

    /// <summary>
    /// Returns the element that is strong against the target, matching GetElementRelation. Fire
    /// gives Water, and GetElementRelation(Water, Fire) is strong. Water gives Electricity,
    /// Electricity gives Nature and Nature gives Fire, which closes the cycle. None and unknown
    /// values give None.
    /// </summary>
    public static ElementType GetStrongElement(ElementType targetElement)
    {
        switch (targetElement)
        {
            default:
            case ElementType.None: return ElementType.None;
            case ElementType.Fire: return ElementType.Water;
            case ElementType.Water: return ElementType.Electricity;
            case ElementType.Electricity: return ElementType.Nature;
            case ElementType.Nature: return ElementType.Fire;
        }
    }

    public static ElementType GetRandomElement()
    {
        // The integer Range excludes its upper bound, so rand is 1, 2, 3 or 4, and the result is
        // whichever ElementType members hold those values.
        int rand = Random.Range(1, 5);
        ElementType targetElement = (ElementType)rand;

        return targetElement;
    }
    public static ElementType GetRandomElementWithException(ElementType except) {
        ElementType targetElement = ElementType.None;
        // Draws again until the result differs from except. If except is outside 1 to 4, the first
        // draw is kept; otherwise each draw succeeds with a chance of 3 in 4.
        do
        {
            int rand = Random.Range(1, 5);
            targetElement = (ElementType)rand;
        }
        while (targetElement == except);

        return targetElement;
    }

    public static ElementType GetRandomElement(ElementType lastElement)
    {
        ElementType targetElement = lastElement;
        // Same loop as GetRandomElementWithException. The body runs at least once only because
        // targetElement starts equal to lastElement.
        for (; targetElement == lastElement;)
        {
            int rand = Random.Range(1, 5);
            targetElement = (ElementType)rand;
        }

        return targetElement;
    }

    public static Color GetElementRelationColor(Relation relation)
    {
        switch (relation)
        {
            default:
            case Relation.none: return damgeColorNormal;
            case Relation.strong: return dmageColorStrong;
            case Relation.weak: return damgeColorWeak;
        }
    }

    /// <summary>
    /// Each attacking element has one strong and one weak target and is neutral to the rest, itself
    /// included. Fire against Nature is strong, Fire against Water is weak, and Fire against
    /// Electricity or Fire is none. Strong and weak mirror each other: Water against Fire is
    /// strong, and Fire against Water is weak.
    /// </summary>
    public static Relation GetElementRelation(ElementType from, ElementType to) {
        if (from == ElementType.Water)
        {
            if (to == ElementType.Electricity)
            {
                return Relation.weak;
            }
            else if (to == ElementType.Fire)
            {
                return Relation.strong;
            }
            else
            {
                return Relation.none;
            }
        }

        if (from == ElementType.Fire)
        {
            if (to == ElementType.Water)
            {
                return Relation.weak;
            }
            else if (to == ElementType.Nature)
            {
                return Relation.strong;
            }
            else
            {
                return Relation.none;
            }
        }

        if (from == ElementType.Nature)
        {
            if (to == ElementType.Fire)
            {
                return Relation.weak;
            }
            else if (to == ElementType.Electricity)
            {
                return Relation.strong;
            }
            else
            {
                return Relation.none;
            }
        }

        if (from == ElementType.Electricity)
        {
            if (to == ElementType.Nature)
            {
                return Relation.weak;
            }
            else if (to == ElementType.Water)
            {
                return Relation.strong;
            }
            else
            {
                return Relation.none;
            }
        }
        // An attacker of None, or of any value not listed, is neutral to everything.
        return Relation.none;
    }

    /// <summary>
    /// When the return is false, as for None, the out value is still Fire resistance, so callers
    /// must check the returned bool before using attribute.
    /// </summary>
    public static bool GetElementResistanceAttributeOfElement(ElementType elementType, out CharacterAttributeName attribute)
    {
        bool attribuiuteExisted = false;
        attribute = CharacterAttributeName.ElementResistance_Fire;

        switch (elementType)
        {
            case ElementType.Fire:
                attribute = CharacterAttributeName.ElementResistance_Fire;
                attribuiuteExisted = true;
                break;
            case ElementType.Water:
                attribute = CharacterAttributeName.ElementResistance_Water;
                attribuiuteExisted = true;
                break;
            case ElementType.Electricity:
                attribute = CharacterAttributeName.ElementResistance_Electricity;
                attribuiuteExisted = true;
                break;
            case ElementType.Nature:
                attribute = CharacterAttributeName.ElementResistance_Nature;
                attribuiuteExisted = true;
                break;
        }

        return attribuiuteExisted;
    }
}

/*
 * Applies one attribute modifier, built from data parameters, to every hero in the current
 * player's hero sequence while active, and removes it on End. The constructor reads the attribute
 * name, value and algorithm and builds the modifier only when both enum names parse. For HP, each
 * hero's IHealth.MaxHP is brought in line with the attribute after the modifier is added or
 * removed.
 */
using UnityEngine;

public class TalentPassive_PartyAttibuteBoost : TalentPassive
{
    bool isDataValid;
    private CharacterAttributeName attributeName;
    private float modifierValue;
    private AttributeModifierAlgorithmType algorithm;
    private AttributeModifier attributeModifier;

    public TalentPassive_PartyAttibuteBoost(Talent.SerializedData _data)
    {
        data = _data;
        isDataValid = true;

        if (!EnumExtensions.TryParseEnum(algorithm, data.param_3, out algorithm))
        {
            isDataValid = false;
        }
        // A value that is not a number becomes 0 without marking the data invalid.
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out modifierValue))
        {
            modifierValue = 0;
        }
        if (!EnumExtensions.TryParseEnum(attributeName, data.param_1, out attributeName))
        {
            isDataValid = false;
        }

        // Setup attribute
        if (isDataValid)
        {
            attributeModifier = new AttributeModifier(modifierValue, algorithm);
        }
    }

    public override string GetDescription()
    {
        if (isDataValid)
        {
            if (algorithm == AttributeModifierAlgorithmType.Addition)
            {
                // The attribute's localized name is looked up by its enum name in lower case.
                return string.Format(TextDatabase.Instance.uielementDict["TalentPassive_Addition"], TextDatabase.Instance.uielementDict[attributeName.ToString().ToLower()], modifierValue);
            }
            else if (algorithm == AttributeModifierAlgorithmType.LinearMultiplication)
            {
                // Multipliers are shown as percentages, e.g. 0.15 is formatted as 15.
                return string.Format(TextDatabase.Instance.uielementDict["TalentPassive_LinearMultiplication"], TextDatabase.Instance.uielementDict[attributeName.ToString().ToLower()], modifierValue * 100);
            }
            else
            {
                // Any other algorithm uses the Equal template.
                return string.Format(TextDatabase.Instance.uielementDict["TalentPassive_Equal"], TextDatabase.Instance.uielementDict[attributeName.ToString().ToLower()], modifierValue);
            }
        }
        else { return "This talent is not set up correctly."; }
    }

    public override void Start(Hero hero)
    {
        // The isActivated guard keeps a second Start from adding the modifier twice.
        if (isActivated) { return; }
        base.Start(hero);
        // The hero argument is ignored; the whole current party gets the modifier.
        var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; ++i)
        {
            Hero tempHero = heroSequence.heros[i];
            tempHero.GetAttribute((int)attributeName).AddModifier(attributeModifier);
            if (attributeName == CharacterAttributeName.HP)
            {
                // Start truncates the new HP value, e.g. 105.6 gives a MaxHP of 105, while End
                // rounds instead.
                tempHero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)tempHero.GetAttribute((int)attributeName).CurrentValue;
            }
        }
    }

    public override void End(Hero hero)
    {
        if (!isActivated) { return; }
        base.End(hero);
        // Removal walks the party as it is when End runs, not the list of heroes that received the
        // modifier.
        var heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; ++i)
        {
            // A failure for one hero is logged and the loop goes on to the next.
            try
            {
                heroSequence.heros[i].GetAttribute((int)attributeName).RemoveModifier(attributeModifier);
                if (attributeName == CharacterAttributeName.HP)
                {
                    IHealth hp = heroSequence.heros[i].MyGameObject.GetComponent<IHealth>();
                    hp.MaxHP = Mathf.RoundToInt(heroSequence.heros[i].GetAttribute(CharacterAttributeName.HP).CurrentValue);
                }
            }
            catch { Debug.LogError("Failed to end talent passive"); }

        }
    }
}

/// <summary>
/// Same modifier pipeline as CustomAttribute, plus a tier bonus and a solo-badge multiplier before
/// modifiers.
/// </summary>
public class CustomHeroAttribute : CustomAttribute
{
    //Base Attributes
    public float modifierPerSoloBadge; // per the feature "hero development", bonus per badge

    public Hero hero;

    /// <summary>
    /// With no hero, tier and badge count are both 0, so neither adds anything.
    /// </summary>
    public int tier
    {
        get
        {
            if (hero != null)
            {
                return hero.Tier;
            }
            return 0;
        }
    }

    public int SoloBadgeAmount
    {
        get
        {
            if (hero != null)
            {
                return hero.FinishedSoloLevelAmount;
            }
            return 0;
        }
    }

    public override float CurrentValue
    {
        get
        {
            float result = 0;
            if (highLevelAttribute == null)
            {
                result = baseValue + UnityEngine.Mathf.CeilToInt(leveledValue);
                result += Hero.AllBonusBuffFromTier(tier);
                // The tier bonus is added first, so badges scale it too. Example: (100 + 10 + 5) ×
                // (1 + 4 × 0.05) = 138.
                result *= 1 + SoloBadgeAmount * modifierPerSoloBadge;
            }
            else
            {
                // The derived path skips the tier bonus and the badge multiplier.
                result = baseValue + highLevelAttributeAlgorithm(highLevelAttribute.CurrentValue);
            }
            // Apply the modifiers
            float eqAdd = 0;        // Sum up all the 'add' modifies
            float eqMul = 1;        // Sum up all the 'multiply' modifiers
            float eqEqu = 0;        // 'Equal' modifiers caused
            bool isEqu = false;     // 'Equal modifier' flag

            for (int i = 0; i < modList.Count; i++)
            {
                if (modList[i].algorithmType == AttributeModifierAlgorithmType.Addition)
                {
                    eqAdd += modList[i].value;
                }
                else if (modList[i].algorithmType == AttributeModifierAlgorithmType.LinearMultiplication)
                {
                    eqMul += modList[i].value - 1f;
                }
                else if (modList[i].algorithmType == AttributeModifierAlgorithmType.Equal)
                {
                    // The final overwritting modifier!
                    eqEqu = modList[i].value;
                    isEqu = true;
                }
            }

            // When 'equal' modifier is added, ignore eqAdd and eqMul
            if (isEqu)
                result = eqEqu;
            else
            {
                // CurrentValue = (Base value + leveled value + added modifiers) * mul modifier
                eqMul = UnityEngine.Mathf.Max(0, eqMul);
                result = (result + eqAdd) * eqMul;
            }

            result = UnityEngine.Mathf.Max(minValue, result);
            return result;
        }
    }
}

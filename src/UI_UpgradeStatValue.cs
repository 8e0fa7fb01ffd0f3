using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stat row of the hero panel: the hero's value of the attribute, and while upgrading the
/// gain since the row was set up (levels or tiers won since then).
/// </summary>
public class UI_UpgradeStatValue : MonoBehaviour
{
    public CharacterAttributeName attribute;
    public Text valueText;
    public Text gainText;

    private Hero hero;
    private float initValue;

    float CurrentValue
    {
        get { return hero.GetAttribute(attribute).CurrentValue; }
    }

    public void setInitValue(Hero _hero)
    {
        hero = _hero;
        initValue = CurrentValue;
        valueText.text = Mathf.RoundToInt(initValue).ToString();
        gainText.gameObject.SetActive(false);
    }

    /// <summary>
    /// reset starts over from the hero's value now; otherwise the gain shows once a level or tier
    /// was won.
    /// </summary>
    public void updateValue(bool reset, int upgradedLevels, int evolvedTiers)
    {
        if (reset)
        {
            setInitValue(hero);
            return;
        }
        float value = CurrentValue;
        valueText.text = Mathf.RoundToInt(value).ToString();
        gainText.text = "+" + Mathf.RoundToInt(value - initValue);
        gainText.gameObject.SetActive(upgradedLevels + evolvedTiers > 0);
    }
}
